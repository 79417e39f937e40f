/*
 * Data command that carries contact group member results. It pairs ContactGroupMemberIclDataObject
 * with ContactGroupMemberData for the generic base, which receives the service and does all
 * processing.
 */
using BelbeVo.Components.Data.Contacts;
using BelbeVo.Components.Icl.Data.Contacts;
using BelbeVo.Components.Service;

namespace BelbeVo.Components.Icl.Commands
{
	public class SearchContactGroupMembersRequestDataCommand : 
		SearchRequestDataCommand<ContactGroupMemberIclDataObject, ContactGroupMemberData>
	{
		public const string CommandNameString = "search-contactgroupmembers-request-data.valrevio.data.cmd.icl";

		public override string Name => CommandNameString;

		public override int Version => 1;
		public override int VersionMin => 1;

		public SearchContactGroupMembersRequestDataCommand(BeldeRixService beldeRixService)
			: base(beldeRixService)
		{
		}
	}
}
