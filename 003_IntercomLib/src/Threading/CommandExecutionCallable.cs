using System;
using System.Linq;

using IntercomLib.Communication;
using IntercomLib.Objects.Commands;

namespace IntercomLib.Threading
{
    /// <summary>
    /// Callable to execute the Command.
    /// </summary>
    public class CommandExecutionCallable
    {

        private readonly IclCommand _command;
        private readonly CommandExecutionContext _commandExecutionContext;
        private readonly int _commandVersion;

        /// <summary>
        /// Creation of the Callable instance to a specific Command execution with the CommandExecutionContext.
        /// </summary>
        /// <param name="command"><see cref="IclCommand"/> the Command to execute.</param>
        /// <param name="commandExecutionContext"><see cref="CommandExecutionContext"/> to which the command was received from.</param>
        /// <param name="commandVersion">The command version the sender used.</param>
        public CommandExecutionCallable(IclCommand command, CommandExecutionContext commandExecutionContext, int commandVersion)
        {
            _command = command;
            _commandExecutionContext = commandExecutionContext;
            _commandVersion = commandVersion;
        }

        /// <summary>
        /// Execute the Callable instance to a specific Command execution with the commandExecutionContext.
        /// </summary>
        /// <returns><see cref="CommandExecutionCallableResult"/> the result of the Executed Command.</returns>
        public CommandExecutionCallableResult Call()
        {
            // Any exception from Execute becomes a Failed result, so Call does not throw because
            // of the command itself; callers must check State before reading the result.
            try
            {
                IclCommandResult commandResult = _command.Execute(_commandExecutionContext, _commandVersion);
                return new CommandExecutionCallableResult(_command, commandResult);
            }
            catch (Exception e)
            {
                // A failed result carries the exception and a null IclCommandResult.
                return new CommandExecutionCallableResult(_command, e);
            }
        }
    }


    /// <summary>
    /// Success always pairs with a result and a null Exception; Failed always pairs with an
    /// Exception and a null result.
    /// </summary>
    public enum CommandExecutionResultState
    { Success, Failed }

    /// <summary>
    /// The Result of the Callable Execution of the CommandExecution
    /// </summary>
    public class CommandExecutionCallableResult
    {
        /// <summary>
        /// Set only by the constructor; it tells which of IclCommandResult or Exception is
        /// populated.
        /// </summary>
        public CommandExecutionResultState State { get; }

        public IclCommand IclCommand { get; }

        public IclCommandResult IclCommandResult { get; }

        public Exception Exception { get; }

        public CommandExecutionCallableResult(IclCommand iclCommand, IclCommandResult iclCommandResult)
        {
            State = CommandExecutionResultState.Success;
            IclCommand = iclCommand;
            IclCommandResult = iclCommandResult;
            Exception = null;
        }

        public CommandExecutionCallableResult(IclCommand iclCommand, Exception exception)
        {
            State = CommandExecutionResultState.Failed;
            IclCommand = iclCommand;
            IclCommandResult = null;
            Exception = exception;
        }
    }
}
