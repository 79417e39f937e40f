/*
 * Plain exception type with message and message-plus-inner-exception constructors; the factory
 * throws it for an unregistered signature.
 */
using System;

namespace IntercomLib.Objects.Factory
{
    public class IclObjectFactoryException : Exception
    {
        public IclObjectFactoryException(string message) : base(message)
        {
        }

        public IclObjectFactoryException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
