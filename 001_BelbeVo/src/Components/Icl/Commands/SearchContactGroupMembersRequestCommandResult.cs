/*
 * Result of the contact group member search, typed to ContactGroupMemberData. It adds only its
 * name; all handling comes from the generic base built with the service.
 */
using BelbeVo.Components.Data.Contacts;
using BelbeVo.Components.Service;

namespace BelbeVo.Components.Icl.Commands
{
	public class SearchContactGroupMembersRequestCommandResult : SearchRequestCommandResult<ContactGroupMemberData>
	{
		public const string CommandResultNameString = "result.search-contactgroupmembers-request.valrevio.cmd.icl";

		public override string Name => CommandResultNameString;

		public SearchContactGroupMembersRequestCommandResult(BeldeRixService beldeRixService)
			: base(beldeRixService)
		{
		}
	}
}
