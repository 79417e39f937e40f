/*
 * Defines the contract each log destination implements: two LogMessage forms, with or without an
 * event id, and a display name.
 */
namespace LogLib
{
    public abstract class LogWriter
    {
        public abstract void LogMessage(Log.LogLevel level, string source, string message, string data, int eventId);

        public abstract void LogMessage(Log.LogLevel level, string source, string message, string data);

        public abstract string Name { get; }
    }
}
