/*
 * Result type for the call log update request. It supplies only its name and version:
 * ProcessCommandResult does nothing, and GetPropertyValues adds nothing beyond what the base class
 * writes.
 */
using IntercomLib.Communication;
using IntercomLib.Objects;
using IntercomLib.Objects.Commands;

namespace BelbeVo.Components.Icl.Commands
{
	public class CallLogUpdateRequestCommandResult : IclCommandResult
	{
		public const string CommandResultNameString = "result.call-log-update-request.valrevio.cmd.icl";

		public override int Version => 1;
		public override int VersionMin => 1;

		public override string Name => CommandResultNameString;

		public override void ProcessCommandResult(CommandExecutionContext commandContext, int commandVersion)
		{
		}

		public override PropertyValueCollection GetPropertyValues()
		{
			return base.GetPropertyValues();
		}
	}
}
