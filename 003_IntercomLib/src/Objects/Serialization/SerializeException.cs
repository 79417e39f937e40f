/*
 * Exception type with a required message and an optional inner exception, kept as its own type so
 * callers can catch it separately.
 */
using System;

namespace IntercomLib.Objects.Serialization
{
    public class SerializeException : Exception
    {
        public SerializeException(string message) : base(message)
        {
        }

        public SerializeException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
