using System.Diagnostics;

namespace LogLib
{
    public class EventlogLogger : LogWriter
    {
        public enum EventlogLog
        {
            Application
        }

        private readonly EventlogLog _log;
        private readonly string _eventsSource;

        public EventlogLogger(EventlogLog log, string eventsSource)
        {
            _log = log;
            _eventsSource = eventsSource;
        }

        private string EventlogLogName
        {
            get
            {
                // Any other enum value yields null.
                if (_log == EventlogLog.Application) return "Application";
                return null;
            }
        }

        public override void LogMessage(Log.LogLevel level, string source, string message, string data, int eventId)
        {

            // Registering a source needs administrative rights; once it exists, the check passes
            // and later calls only write.
            if (!EventLog.SourceExists(_eventsSource))
            {
                EventLog.CreateEventSource(_eventsSource, EventlogLogName);
            }

            // Any level other than Error or Warning is written as Information.
            var type = EventLogEntryType.Information;
            if (level == Log.LogLevel.Error) type = EventLogEntryType.Error;
            if (level == Log.LogLevel.Warning) type = EventLogEntryType.Warning;

            // Detail text, when present, goes on a new line after the "[source] message" line;
            // null or empty data adds nothing.
            EventLog.WriteEntry(_eventsSource,
                string.IsNullOrEmpty(data)
                    ? "[" + source + "] " + message
                    : "[" + source + "] " + message + "\r\n" + data, type, eventId);
        }

        public override void LogMessage(Log.LogLevel level, string source, string message, string data)
        {
            // Entries written without an id get event id 0.
            this.LogMessage(level, source, message, data, 0);
        }

        public override string Name {get { return "EventlogLogger"; }}
    }
}
