/*
 * Delivers conversation search hits as their ICL data objects; the base class checks the session
 * and forwards each RemoteConversationSearchConversation to the service, so only name and versions
 * are set here.
 */
using BelbeVo.Components.Data.Search;
using BelbeVo.Components.Icl.Data.Search;
using BelbeVo.Components.Service;

namespace BelbeVo.Components.Icl.Commands
{
   public class SearchConversationsRequestDataCommand : SearchRequestDataCommand<RemoteConversationSearchConversationIclDataObject, RemoteConversationSearchConversation>
   {
      public const string CommandNameString = "search-conversations-request-data.valrevio.data.cmd.icl";

      public override string Name => CommandNameString;

      public override int Version => 1;

      public override int VersionMin => 1;

      public SearchConversationsRequestDataCommand(BeldeRixService beldeRixService) : base(beldeRixService)
      {
      }
   }
}
