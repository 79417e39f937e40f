/*
 * Exception that carries the IclObject it concerns. Each constructor stores the given object
 * unchecked, alongside the optional message and inner exception.
 */
using System;

namespace IntercomLib.Objects
{
    public class IclObjectException : Exception
    {
        public IclObject IclObject { get; }

        public IclObjectException(IclObject iclObject)
        {
            IclObject = iclObject;
        }

        public IclObjectException(IclObject iclObject, string message) : base(message)
        {
            IclObject = iclObject;
        }


        public IclObjectException(IclObject iclObject, string message, Exception innerException) : base(message,
            innerException)
        {
            IclObject = iclObject;
        }
    }
}
