/*
 * Exception type with a required message and an optional inner exception, kept as its own type so
 * callers can catch it separately.
 */
using System;

namespace IntercomLib.Objects.Serialization
{
    public class DeserializeException : Exception
    {
        public DeserializeException(string message) : base(message)
        {
        }

        public DeserializeException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
