/*
 * Keeps the most recent formatted log lines in memory, dropping the oldest once the capacity is
 * reached. Both LogMessage overloads format a line and pass it to Enqueue, which trims and appends
 * under _lock and then raises EntryAdded. GetAll, Clear and Count read or reset the same queue
 * under that lock, so callers on other threads see a consistent state.
 */
namespace LogLib
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>LogWriter that stores formatted log lines in a fixed-size circular buffer for in-app log viewing.</summary>
    public class CircularLogBuffer : LogWriter
    {
        private readonly Queue<string> _buffer;
        /// <summary>
        /// Upper bound on stored lines; Enqueue evicts from the front until the count is below it.
        /// </summary>
        private readonly int _maxCapacity;
        private readonly object _lock = new object();

        /// <summary>Fires on the calling thread when a new entry is appended.</summary>
        public event Action<string> EntryAdded;

        /// <summary>
        /// Defaults to keeping the last 5000 lines.
        /// </summary>
        public CircularLogBuffer() : this(5000) { }

        public CircularLogBuffer(int maxCapacity)
        {
            _maxCapacity = maxCapacity;
            _buffer = new Queue<string>(maxCapacity);
        }

        /// <inheritdoc/>
        public override string Name => "CircularLogBuffer";

        /// <summary>Returns a snapshot of all entries in the buffer.</summary>
        public IReadOnlyList<string> GetAll()
        {
            // Copies into a new list so callers can enumerate it while other threads keep logging.
            lock (_lock)
                return new List<string>(_buffer);
        }

        /// <summary>Clears all entries from the buffer.</summary>
        public void Clear()
        {
            lock (_lock)
                _buffer.Clear();
        }

        /// <summary>Thread-safe entry count.</summary>
        public int Count { get { lock (_lock) return _buffer.Count; } }

        /// <inheritdoc/>
        public override void LogMessage(Log.LogLevel level, string source, string message, string data, int eventId)
        {
            Enqueue(FormatLogLine(level, source, message, data, eventId));
        }

        /// <inheritdoc/>
        public override void LogMessage(Log.LogLevel level, string source, string message, string data)
        {
            Enqueue(FormatLogLine(level, source, message, data, null));
        }

        private void Enqueue(string line)
        {
            lock (_lock)
            {
                // With capacity 3 and three stored lines, one is dequeued before the fourth is
                // added, so the count stays 3.
                while (_buffer.Count >= _maxCapacity)
                    _buffer.Dequeue();
                _buffer.Enqueue(line);
            }

            // Raised after the lock is released, so handlers run without holding it.
            EntryAdded?.Invoke(line);
        }

        private static string FormatLogLine(Log.LogLevel level, string source, string message, string data, int? eventId)
        {
            DateTime now = DateTime.Now;
            char levelChar = level.ToString()[0];
            var sb = new StringBuilder();

            // Example: Information from source Net with event id 12 at 09:05:03.007 gives
            // 09:05:03.007 I [Net] [12] followed by the message.
            if (eventId.HasValue)
                sb.AppendFormat("{0:D2}:{1:D2}:{2:D2}.{3:D3} {4} [{5}] [{6}] {7}",
                    now.Hour, now.Minute, now.Second, now.Millisecond,
                    levelChar, source, eventId.Value, message);
            else
                sb.AppendFormat("{0:D2}:{1:D2}:{2:D2}.{3:D3} {4} [{5}] {6}",
                    now.Hour, now.Minute, now.Second, now.Millisecond,
                    levelChar, source, message);

            // Data goes on its own line with no trailing line break; null or empty data adds
            // nothing.
            if (!string.IsNullOrEmpty(data))
            {
                sb.AppendLine();
                sb.Append(data);
            }

            return sb.ToString();
        }
    }
}
