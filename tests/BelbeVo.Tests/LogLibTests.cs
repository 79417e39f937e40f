/*
 * Tests the static Log and its writers. Writers registered with Log receive formatted lines,
 * filtered by the current log level, and a CircularLogBuffer keeps only its newest entries. Log is
 * shared static state, so writers added by one test stay registered and also receive lines from
 * other tests. Each test therefore picks out lines by its own tag, and the Collection attribute
 * keeps these tests from running in parallel with others in the same collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LogLib;
using Xunit;

namespace BelbeVo.Tests
{
    [Collection("Log")]
    public class LogLibTests
    {
        /// <summary>
        /// Records both Write and WriteLine calls as whole entries, so a message with a data part
        /// shows up as one entry that contains newlines.
        /// </summary>
        private class CollectingWriter : TextFormatLogWriter
        {
            public readonly List<string> Lines = new List<string>();
            public override string Name => "Collecting";
            public override void Write(string message) => Lines.Add(message);
            public override void WriteLine(string message) => Lines.Add(message);
        }

        private static (CollectingWriter, CircularLogBuffer) Register()
        {
            var writer = new CollectingWriter();
            // The buffer holds three entries, which is enough for the two lines the level test
            // expects.
            var buffer = new CircularLogBuffer(3);
            Log.AddSyslogWriter(writer);
            Log.AddSyslogWriter(buffer);
            return (writer, buffer);
        }

        private static List<string> Mine(IEnumerable<string> lines, string tag) =>
            lines.Where(l => l.Contains("[" + tag + "]")).ToList();

        [Fact]
        public void MessagesReachWritersOnlyAtOrBelowCurrentLevel()
        {
            var (writer, buffer) = Register();
            // The global level is saved and restored in finally, so a failing assertion cannot
            // leave Warning in place for other tests.
            Log.LogLevel old = Log.CurrentLogLevel;
            try
            {
                Log.CurrentLogLevel = Log.LogLevel.Warning;
                Log.E("LevelTag", "error line");
                Log.W("LevelTag", "warning line");
                Log.I("LevelTag", "info line");
                // The debug overload takes a factory. Below the Warning threshold it must not run,
                // or its exception would fail the test.
                Log.D("LevelTag", () => throw new InvalidOperationException("factory must not run"));
            }
            finally
            {
                Log.CurrentLogLevel = old;
            }

            List<string> lines = Mine(writer.Lines, "LevelTag");
            // Error and Warning pass while Information and Debug are dropped, so exactly two lines
            // arrive, in call order. Each has the time to milliseconds, the level letter, the tag
            // in brackets and the message.
            Assert.Equal(2, lines.Count);
            Assert.Matches(@"^\d\d:\d\d:\d\d\.\d{3} E \[LevelTag\] error line$", lines[0]);
            Assert.Matches(@"^\d\d:\d\d:\d\d\.\d{3} W \[LevelTag\] warning line$", lines[1]);
            Assert.Equal(2, Mine(buffer.GetAll(), "LevelTag").Count);
        }

        [Fact]
        public void ExceptionIsLoggedWithItsInnerExceptions()
        {
            var (writer, _) = Register();
            var ex = new InvalidOperationException("outer", new ArgumentException("middle", new FormatException("inner")));

            // A single warning call writes the outer exception at W, then each inner exception as
            // its own E line with an InnerException prefix, outermost first.
            Log.W("ExTag", ex);

            List<string> lines = Mine(writer.Lines, "ExTag");
            Assert.Equal(3, lines.Count);
            Assert.Contains(" W [ExTag] [System.InvalidOperationException]: outer", lines[0]);
            Assert.Contains(" E [ExTag] InnerException: [System.ArgumentException]: middle", lines[1]);
            Assert.Contains(" E [ExTag] InnerException: [System.FormatException]: inner", lines[2]);
        }

        [Fact]
        public void CircularBufferKeepsNewestEntriesWithinCapacity()
        {
            var buffer = new CircularLogBuffer(3);
            var added = new List<string>();
            buffer.EntryAdded += added.Add;
            for (int i = 1; i <= 5; i++)
                buffer.LogMessage(Log.LogLevel.Information, "Buf", "entry " + i, null);
            // Six entries go into a buffer of capacity 3, so entries 1 to 3 are evicted and
            // entries 4, 5 and the last remain. EntryAdded still fires for all six.
            buffer.LogMessage(Log.LogLevel.Error, "Buf", "with id", "details", 42);

            IReadOnlyList<string> all = buffer.GetAll();
            Assert.Equal(3, buffer.Count);
            Assert.EndsWith("entry 4", all[0]);
            Assert.EndsWith("entry 5", all[1]);
            // An event id appears in brackets before the message, and the data follows after a
            // newline. The NewLine characters are escaped into regex form.
            Assert.Matches(@"E \[Buf\] \[42\] with id" + Environment.NewLine.Replace("\r", "\\r").Replace("\n", "\\n") + "details$", all[2]);
            Assert.Equal(6, added.Count);
        }

        [Fact]
        public void TextFormatWriterAddsEventIdAndDataLine()
        {
            var writer = new CollectingWriter();
            writer.LogMessage(Log.LogLevel.Debug, "Fmt", "message", "data", 7);
            writer.LogMessage(Log.LogLevel.Information, "Fmt", "plain", null);

            string nl = Environment.NewLine;
            Assert.Matches(@"^\d\d:\d\d:\d\d\.\d{3} D \[Fmt\] \[7\] message$", writer.Lines[0].Split(nl)[0]);
            // A message with data ends with the data and a trailing newline, while a message
            // without data has no trailing newline.
            Assert.EndsWith(" D [Fmt] [7] message" + nl + "data" + nl, writer.Lines[0]);
            Assert.Matches(@"^\d\d:\d\d:\d\d\.\d{3} I \[Fmt\] plain$", writer.Lines[1]);
        }
    }
}
