/*
 * Writes log entries to the Windows event log under a fixed event source, registering that source
 * on first use if it does not yet exist.
 */
namespace LogLib
{
    using System.Diagnostics;
    using static System.Diagnostics.EventLog;

    public class EventLogLogger : LogWriter
    {
        private readonly EventLogTarget _logTarget;
        private readonly string _eventsSource;

        public EventLogLogger(EventLogTarget logTarget, string eventsSource)
        {
            _logTarget = logTarget;
            _eventsSource = eventsSource;
        }

        private string EventLogTargetName => _logTarget switch
        {
            EventLogTarget.Application => nameof(EventLogTarget.Application),
            _ => null,
        };

        public override void LogMessage(Log.LogLevel level, string source, string message, string data, int eventId)
        {
            // Checked on every message; registration normally needs administrative rights, and a
            // failure throws to the caller, where Log discards it.
            if (!SourceExists(_eventsSource))
            {
                CreateEventSource(_eventsSource, EventLogTargetName);
            }

            // Error and Warning map to their own event types; Information and Debug both become
            // Information.
            var eventType = EventLogEntryType.Information;
            if (level == Log.LogLevel.Error) eventType = EventLogEntryType.Error;
            if (level == Log.LogLevel.Warning) eventType = EventLogEntryType.Warning;

            // Source and message form the first line, with data after a CRLF when present.
            WriteEntry(_eventsSource,
                string.IsNullOrEmpty(data)
                ? "[" + source + "] " + message
                : "[" + source + "] " + message + "\r\n" + data,
                eventType, eventId);
        }

        public override void LogMessage(Log.LogLevel level, string source, string message, string data)
        {
            // Without an event id, entries are written with id 0.
            LogMessage(level, source, message, data, 0);
        }

        public override string Name => nameof(EventLogLogger);

        public enum EventLogTarget
        {
            Application,
        }
    }
}
