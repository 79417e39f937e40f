/*
 * Immutable outcome of one command run; the constructor is private, so instances come only from
 * Success or Error. Success sets Result to Success with the command's result and no exception.
 * Error sets Result to Failed with the exception and a null IclCommandResult, so readers should
 * test Result before using either field.
 */
using System;
using IntercomLib.Objects.Commands;

namespace IntercomLib.Threading
{
    public class CommandExecutionWrapperResult
    {
        private CommandExecutionWrapperResult(CommandExecutionResult result, IclCommand iclCommand,
            IclCommandResult iclCommandResult, Exception exception)
        {
            Result = result;
            IclCommand = iclCommand;
            IclCommandResult = iclCommandResult;
            Exception = exception;
        }

        public static CommandExecutionWrapperResult Success(IclCommand iclCommand, IclCommandResult iclCommandResult)
        {
            return new CommandExecutionWrapperResult(CommandExecutionResult.Success, iclCommand, iclCommandResult,
                null);
        }

        public static CommandExecutionWrapperResult Error(IclCommand iclCommand, Exception exception)
        {
            return new CommandExecutionWrapperResult(CommandExecutionResult.Failed, iclCommand, null,
                exception);
        }

        public CommandExecutionResult Result { get; }
        public IclCommand IclCommand { get; }
        public IclCommandResult IclCommandResult { get; }
        public Exception Exception { get; }
    }
}
