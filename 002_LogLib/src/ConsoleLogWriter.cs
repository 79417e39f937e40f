/*
 * Sends the text produced by TextFormatLogWriter straight to standard output through Console.
 */
namespace LogLib
{
    using System;

    public class ConsoleLogWriter : TextFormatLogWriter
    {
        public override void Write(string message) => Console.Write(message);

        public override void WriteLine(string message) => Console.WriteLine(message);

        public override string Name => "ConsoleSyslogWriter";
    }
}
