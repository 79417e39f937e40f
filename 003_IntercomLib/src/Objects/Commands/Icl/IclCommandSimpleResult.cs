/*
 * Minimal concrete result named 'simple-result.icl' at version 1 that adds nothing beyond the base
 * result's source command id, status code and message; processing it does nothing.
 */
using IntercomLib.Communication;

namespace IntercomLib.Objects.Commands.Icl
{
    public class IclCommandSimpleResult : IclCommandResult
    {
        public const string CommandResultNameString = "simple-result.icl";

        public override int Version => 1;
        public override int VersionMin => 1;
        public override string Name => CommandResultNameString;

        /// <summary>
        /// Status code 100 is defined here for callers; this class never sets it itself.
        /// </summary>
        public const int StatusCodeCommandAlreadyRunning = 100;

        public IclCommandSimpleResult() : base()
        {
        }

        public IclCommandSimpleResult(string sourceCommandGuid, int statusCode, string message)
            : base(sourceCommandGuid, statusCode, message)
        {
        }

        public override void ProcessCommandResult(CommandExecutionContext commandContext, int commandVersion)
        {
        }
    }
}
