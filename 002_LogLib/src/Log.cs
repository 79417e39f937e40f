/*
 * Provides the static logging entry points: the single-letter methods pick a level and forward to
 * LogMessage, which drops anything more verbose than CurrentLogLevel and hands the rest to every
 * registered writer in registration order. Writers are added through AddSyslogWriter and shared by
 * all callers for the life of the process. Exception overloads turn the exception into a message
 * plus stack trace and then log its inner exceptions in turn.
 */
namespace LogLib
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public class Log
    {
        public enum LogLevel
        {
            Error,
            Warning,
            Information,
            Debug
        }

        /// <summary>
        /// Levels are ordered Error &lt; Warning &lt; Information &lt; Debug, so this default
        /// passes everything except Debug.
        /// </summary>
        public static LogLevel CurrentLogLevel { get; set; } = LogLevel.Information;

        [Obsolete("Use the Func<string> overload to avoid string allocation when debug level is not active.")]
        public static void D(string source, string message, string data = null)
        {
            LogMessage(LogLevel.Debug, source, message, data);
        }

        public static void D(string source, Func<string> messageFactory, string data = null)
        {
            // Checked before calling the factory, so the message string is never built when Debug
            // is filtered out.
            if (LogLevel.Debug > CurrentLogLevel)
                return;
            LogMessage(LogLevel.Debug, source, messageFactory(), data);
        }

        public static void D(string source, int eventId, string message, string data = null)
        {
            LogMessage(LogLevel.Debug, source, eventId, message, data);
        }

        public static void I(string source, string message, string data = null)
        {
            LogMessage(LogLevel.Information, source, message, data);
        }

        public static void I(string source, int eventId, string message, string data = null)
        {
            LogMessage(LogLevel.Information, source, eventId, message, data);
        }

        public static void W(string source, string message, string data = null)
        {
            LogMessage(LogLevel.Warning, source, message, data);
        }

        public static void W(string source, Exception ex)
        {
            // Type and message become the text and the stack trace goes in data; an inner
            // exception is then logged at Error through E, which recurses down the chain.
            LogMessage(LogLevel.Warning, source, string.Format("[{0}]: {1}", ex.GetType().ToString(), ex.Message), ex.StackTrace);
            if (ex.InnerException != null) E(source, "InnerException", ex.InnerException);
        }

        public static void W(string source, int eventId, string message, string data = null)
        {
            LogMessage(LogLevel.Warning, source, eventId, message, data);
        }

        public static void E(string source, Exception ex)
        {
            LogMessage(LogLevel.Error, source, string.Format("[{0}]: {1}", ex.GetType().ToString(), ex.Message), ex.StackTrace);
            if (ex.InnerException != null) E(source, "InnerException", ex.InnerException);
        }

        public static void E(string source, string message, Exception ex) {
            // Example: message Load failed with an IOException gives Load failed:
            // [System.IO.IOException]: followed by the exception message.
            LogMessage(LogLevel.Error, source, string.Format("{0}: [{1}]: {2}", message, ex.GetType().ToString(), ex.Message), ex.StackTrace);
            if (ex.InnerException != null) E(source, "InnerException", ex.InnerException);
        }

        public static void E(string source, string message, string data = null)
        {
            LogMessage(LogLevel.Error, source, message, data);
        }

        public static void E(string source, int eventId, string message, string data = null)
        {
            LogMessage(LogLevel.Error, source, eventId, message, data);
        }

        protected static void LogMessage(LogLevel level, string source, int? eventId, string message, string data)
        {
            // Example: with CurrentLogLevel Warning, Information (2) is greater than Warning (1)
            // and is dropped.
            if (level > CurrentLogLevel) return;
            foreach (LogWriter writer in SyslogWriters)
            {
                // Any exception from one writer is swallowed so the remaining writers still
                // receive the entry.
                try
                {
                    // A null id selects the four-argument overload, letting each writer use its
                    // format without an id.
                    if (eventId == null)
                        writer.LogMessage(level, source, message, data);
                    else
                        writer.LogMessage(level, source, message, data, eventId.Value);
                }
                catch (System.Exception)
                {
                }
            }
        }

        protected static void LogMessage(LogLevel level, string source, string message, string data)
        {
            LogMessage(level, source, null, message, data);
        }

        /// <summary>
        /// Shared by all callers; nothing removes writers once added.
        /// </summary>
        private static readonly ICollection<LogWriter> SyslogWriters = new Collection<LogWriter>();

        public static void AddSyslogWriter(LogWriter syslogWriter)
        {
            SyslogWriters.Add(syslogWriter);
        }
    }
}
