/*
 * Result of the contact group search, typed to ContactGroupData. It supplies only its name; the
 * generic base holds the service and the behaviour.
 */
using BelbeVo.Components.Data.Contacts;
using BelbeVo.Components.Service;

namespace BelbeVo.Components.Icl.Commands
{
	public class SearchContactGroupsRequestCommandResult : SearchRequestCommandResult<ContactGroupData>
	{
		public const string CommandResultNameString = "result.search-contactgroups-request.valrevio.cmd.icl";

		public override string Name => CommandResultNameString;

		public SearchContactGroupsRequestCommandResult(BeldeRixService beldeRixService)
			: base(beldeRixService)
		{
		}
	}
}
