/*
 * Result of a conversation search, named "result." plus the request's name; the base class reports
 * the session outcome to the service as RemoteConversationSearchConversation.
 */
using BelbeVo.Components.Data.Search;
using BelbeVo.Components.Service;

namespace BelbeVo.Components.Icl.Commands
{
   public class SearchConversationsRequestCommandResult : SearchRequestCommandResult<RemoteConversationSearchConversation>
   {
      public const string CommandResultNameString = "result." + SearchConversationsRequestCommand.CommandNameString;

      public override string Name => CommandResultNameString;

      public SearchConversationsRequestCommandResult(BeldeRixService beldeRixService) : base(beldeRixService)
      {
      }
   }
}
