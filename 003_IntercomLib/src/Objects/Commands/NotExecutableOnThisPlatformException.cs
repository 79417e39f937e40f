/*
 * Plain exception type with a parameterless and a message constructor, adding no state of its own.
 */
using System;

namespace IntercomLib.Objects.Commands
{
    public class NotExecutableOnThisPlatformException : Exception
    {
        public NotExecutableOnThisPlatformException() : base()
        {
        }

        public NotExecutableOnThisPlatformException(string message) : base(message)
        {
        }
    }
}
