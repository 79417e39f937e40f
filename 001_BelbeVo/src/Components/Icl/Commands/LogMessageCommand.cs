/*
 * Receives a log message from the remote side and writes it through the service's remote log. The
 * level travels in the inherited integer Tag, exposed as a LogLevel by casting. Execute prefixes
 * the message with its bracketed source, logs it under the fixed RemoteLog tag, and turns any
 * failure into a CommandExecutionException. LogMessageReceivedEventArgs is a read-only carrier for
 * the same five values.
 */
using System;
using LogLib;
using IntercomLib.Communication;
using IntercomLib.Objects.Commands;
using IntercomLib.Objects.Commands.Icl;
using BelbeVo.Components.Service;

namespace BelbeVo.Components.Icl.Commands
{
    public class LogMessageCommand : MessageCommandBase
    {
        private readonly BeldeRixService beldeRixService;

        public const string CommandNameString = "log.message.icl";
        private const string LogTag = "RemoteLog";

        public override int Version => 1;
        public override int VersionMin => 1;

        public override string Name => CommandNameString;

        public override bool IsExecutableOnThisPlatform => true;
        public override MultiInstanceBehaviour MultiInstanceBehaviour => MultiInstanceBehaviour.Queue;

        /// <summary>
        /// No storage of its own: a C# enum cast does not check range, so an integer outside
        /// LogLevel passes through unchanged.
        /// </summary>
        public LogLib.Log.LogLevel LogLevel { get => (LogLib.Log.LogLevel)Tag; set => Tag = (int)value; }

        public LogMessageCommand(BeldeRixService beldeRixService)
        {
            this.beldeRixService = beldeRixService;
        }

        public override IclCommandResult Execute(CommandExecutionContext commandExecutionContext, int commandVersion)
        {
            try
            {
                // For Source "app" and Message "started", the logged text is "[app] started".
                beldeRixService.LogRemoteLogMessage(LogLevel, TimeStamp, LogTag,
                        $"[{Source}] {Message}", Data);
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception and its message is
                // appended.
                throw new CommandExecutionException("Failed to invoke log message received handler: " + ex.Message, ex);
            }

            return null;
        }
    }

    /// <summary>
    /// All values are set once in the constructor and exposed through get-only properties.
    /// </summary>
    public class LogMessageReceivedEventArgs : EventArgs
    {
        public LogLib.Log.LogLevel LogLevel { get; }
        public DateTime TimeStamp { get; }
        public string Source { get; }

        public string Message { get; }

        public string Data { get; }

        public LogMessageReceivedEventArgs(LogLib.Log.LogLevel logLevel, DateTime timeStamp, string source, string message, string data)
        {
            LogLevel = logLevel;
            TimeStamp = timeStamp;
            Source = source;
            Message = message;
            Data = data;
        }
    }
}
