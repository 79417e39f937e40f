/*
 * Data command that carries contact group results. It binds ContactGroupIclDataObject to
 * ContactGroupData for the generic base, which receives the service and handles everything else.
 */
using BelbeVo.Components.Data.Contacts;
using BelbeVo.Components.Icl.Data.Contacts;
using BelbeVo.Components.Service;

namespace BelbeVo.Components.Icl.Commands
{
	public class SearchContactGroupsRequestDataCommand : 
		SearchRequestDataCommand<ContactGroupIclDataObject, ContactGroupData>
	{
		public const string CommandNameString = "search-contactgroups-request-data.valrevio.data.cmd.icl";

		public override string Name => CommandNameString;

		public override int Version => 1;
		public override int VersionMin => 1;

		public SearchContactGroupsRequestDataCommand(BeldeRixService beldeRixService)
			: base(beldeRixService)
		{
		}
	}
}
