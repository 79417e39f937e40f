/*
 * Reply to the conversations update request, identified by its result name at version 1. It
 * carries no values of its own, and processing it on arrival does nothing.
 */
using IntercomLib.Communication;
using IntercomLib.Objects;
using IntercomLib.Objects.Commands;

namespace BelbeVo.Components.Icl.Commands
{
    public class ConversationsUpdateRequestCommandResult : IclCommandResult
    {
        /// <summary>
        /// Name that the result creator matches to build this type.
        /// </summary>
        public const string CommandResultNameString = "result.conversations-update-request.valrevio.cmd.icl";

        public override int Version
        {
            get { return 1; }
        }

        public override int VersionMin
        {
            get { return 1; }
        }

        public override string Name
        {
            get { return CommandResultNameString; }
        }

        public override void ProcessCommandResult(CommandExecutionContext commandExecutionContext, int commandVersion)
        {
        }
    }
}
