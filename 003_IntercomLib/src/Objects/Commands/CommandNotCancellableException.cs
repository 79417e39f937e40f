/*
 * Plain exception type with a parameterless constructor and a message constructor, adding no state
 * beyond the base Exception.
 */
using System;

namespace IntercomLib.Objects.Commands
{
    public class CommandNotCancellableException : Exception
    {
        public CommandNotCancellableException() : base()
        {
        }

        public CommandNotCancellableException(string message) : base(message)
        {
        }
    }
}
