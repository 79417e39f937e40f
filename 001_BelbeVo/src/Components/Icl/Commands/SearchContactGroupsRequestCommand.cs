/*
 * Request for a search over contact groups, sent from this side only. It inherits the search
 * string and session id fields, and its inherited Execute throws. It is declared
 * KeepLastAndWaitForResult.
 */
using IntercomLib.Communication;
using IntercomLib.Objects;
using IntercomLib.Objects.Commands;

namespace BelbeVo.Components.Icl.Commands
{
	public class SearchContactGroupsRequestCommand : StringSearchRequestCommand
	{
		public const string CommandNameString = "search-contactgroups-request.valrevio.cmd.icl";

		public override int Version => 1;
		public override int VersionMin => 1;
		public override bool IsExecutableOnThisPlatform => false;
		public override MultiInstanceBehaviour MultiInstanceBehaviour => MultiInstanceBehaviour.KeepLastAndWaitForResult;

		public override string Name => CommandNameString;
	}
}
