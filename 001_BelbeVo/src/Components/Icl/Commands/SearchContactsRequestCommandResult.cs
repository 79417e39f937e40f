/*
 * Result of a contact search whose name is "result." plus the request's name; the base class hands
 * the session outcome to the service as ContactData.
 */
using BelbeVo.Components.Data.Contacts;
using BelbeVo.Components.Service;

namespace BelbeVo.Components.Icl.Commands
{
   public class SearchContactsRequestCommandResult : SearchRequestCommandResult<ContactData>
   {
      public const string CommandResultNameString = "result." + SearchContactsRequestCommand.CommandNameString;

      public override string Name => CommandResultNameString;

      public SearchContactsRequestCommandResult(BeldeRixService beldeRixService): base(beldeRixService)
      {
      }
   }
}
