/*
 * Exception carrying only a property name; it sets no message and no inner exception.
 */
using System;

namespace IntercomLib.Objects
{
    public class PropertyValueNotFoundException : Exception
    {
        public string PropertyName { get; }

        public PropertyValueNotFoundException(string propertyName)
        {
            PropertyName = propertyName;
        }
    }
}
