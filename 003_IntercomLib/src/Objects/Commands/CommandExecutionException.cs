/*
 * Plain exception type with a message-only constructor and one that also wraps an inner exception;
 * it adds no state of its own.
 */
using System;

namespace IntercomLib.Objects.Commands
{
    public class CommandExecutionException : Exception
    {
        public CommandExecutionException(string message) : base(message)
        {
        }

        public CommandExecutionException(string message, Exception innerException) 
            : base(message, innerException)
        {
        }
    }
}
