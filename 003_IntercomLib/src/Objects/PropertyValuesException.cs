/*
 * Exception thrown when property values cannot be built, parsed or cast to the requested type; it
 * takes a message and optionally an inner exception.
 */
using System;

namespace IntercomLib.Objects
{
    public class PropertyValuesException : Exception
    {
        public PropertyValuesException(string message) : base(message)
        {
        }

        public PropertyValuesException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
