/*
 * Abstract command that subclasses execute against a CommandExecutionContext to produce a result,
 * reporting its signature as 'IclCommand' for the object factory. Cancellation is only a flag that
 * CancelCommandExecution sets and nothing here clears; stopping a running Execute is up to the
 * subclass.
 */
using IntercomLib.Communication;

namespace IntercomLib.Objects.Commands
{
    public abstract class IclCommand : IclCommandObject
    {
        protected const string IclCommandNamePrefix = "cmd.icl";

        public const string ObjectSignatureString = "IclCommand";

        public abstract IclCommandResult Execute(CommandExecutionContext commandExecutionContext, int commandVersion);
        public void CancelCommandExecution()
        {
            IsCancelRequested = true;
        }

        public bool IsCancelRequested { get; private set; }

        public abstract bool IsExecutableOnThisPlatform { get; }
        public abstract MultiInstanceBehaviour MultiInstanceBehaviour { get; }

        public override string ObjectSignature => ObjectSignatureString;
    }
}
