/*
 * Formats entries as timestamped text lines and leaves the actual output to subclasses through
 * Write and WriteLine; only WriteLine is used here.
 */
namespace LogLib
{
    using System;
    using System.Text;

    public abstract class TextFormatLogWriter : LogWriter
    {
        public abstract void Write(string message);

        public abstract void WriteLine(string message);

        public override void LogMessage(Log.LogLevel level, string source, string message, string data, int eventId)
        {
            DateTime now = DateTime.Now;
            // Uses the first letter of the level name, so Information becomes I.
            char levelChar = level.ToString()[0];
            // Example: Warning from Db with id 7 at 14:02:09.045 gives 14:02:09.045 W [Db] [7]
            // followed by the message.
            string logMessage = string.Format(
                "{0:D2}:{1:D2}:{2:D2}.{3:D3} {4} [{5}] [{6}] {7}",
                now.Hour, now.Minute, now.Second, now.Millisecond,
                levelChar, source, eventId, message);

            // Only null skips data; an empty string still adds a line.
            if (data == null)
            {
                WriteLine(logMessage);
            }
            else
            {
                var sb = new StringBuilder();
                // Both lines end with a line break and WriteLine adds another, so the written text
                // ends with an empty line.
                sb.AppendLine(logMessage);
                sb.AppendLine(data);
                WriteLine(sb.ToString());
            }
        }

        public override void LogMessage(Log.LogLevel level, string source, string message, string data)
        {
            DateTime now = DateTime.Now;
            char levelChar = level.ToString()[0];
            string logMessage = string.Format(
                "{0:D2}:{1:D2}:{2:D2}.{3:D3} {4} [{5}] {6}",
                now.Hour, now.Minute, now.Second, now.Millisecond,
                levelChar, source, message);

            if (data == null)
            {
                WriteLine(logMessage);
            }
            else
            {
                var sb = new StringBuilder();
                sb.AppendLine(logMessage);
                sb.AppendLine(data);
                WriteLine(sb.ToString());
            }
        }
    }
}
