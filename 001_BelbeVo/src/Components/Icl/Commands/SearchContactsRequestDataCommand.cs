/*
 * Delivers contact search hits as ContactIclDataObject items; the base class checks the session
 * and passes each ContactData to the service, so only name and versions are set here.
 */
using BelbeVo.Components.Data.Contacts;
using BelbeVo.Components.Icl.Data.Contacts;
using BelbeVo.Components.Service;

namespace BelbeVo.Components.Icl.Commands
{
   public class SearchContactsRequestDataCommand : SearchRequestDataCommand<ContactIclDataObject, ContactData>
   {
      public const string CommandNameString = "search-contacts-request-data.valrevio.data.cmd.icl";

      public SearchContactsRequestDataCommand(BeldeRixService beldeRixService) : base(beldeRixService)
      {
      }

      public override string Name => CommandNameString;

      public override int Version => 1;

      public override int VersionMin => 1;
   }
}
