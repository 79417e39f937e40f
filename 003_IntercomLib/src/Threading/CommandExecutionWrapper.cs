/*
 * Binds a command to its execution context and version so it can be run later, and turns the
 * outcome into a CommandExecutionWrapperResult. Any exception thrown while executing is caught and
 * returned as an Error result carrying that exception. Callers therefore inspect Result instead of
 * catching exceptions from Execute.
 */
using System;
using IntercomLib.Communication;
using IntercomLib.Objects.Commands;

namespace IntercomLib.Threading
{
    public class CommandExecutionWrapper
    {
        private readonly IclCommand _command;
        private readonly CommandExecutionContext _commandExecutionContext;
        private readonly int _commandVersion;

        public CommandExecutionWrapper(IclCommand command, CommandExecutionContext commandExecutionContext,
            int commandVersion)
        {
            _command = command;
            _commandExecutionContext = commandExecutionContext;
            _commandVersion = commandVersion;
        }

        public CommandExecutionWrapperResult Execute()
        {
            try
            {
                var result = _command.Execute(_commandExecutionContext, _commandVersion);
                return CommandExecutionWrapperResult.Success(_command, result);
            }
            catch (Exception e)
            {
                return CommandExecutionWrapperResult.Error(_command, e);
            }
        }
    }
}
