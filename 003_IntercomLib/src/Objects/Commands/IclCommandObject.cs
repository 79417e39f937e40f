/*
 * Base for commands and results that gives each new instance an identifier made from a fresh GUID
 * in the 32-hex-digit 'N' form, and round-trips it as the 'Guid' property.
 */
using System;

namespace IntercomLib.Objects.Commands
{
    public abstract class IclCommandObject : IclObject
    {
        public string Guid { get; private set; }

        protected IclCommandObject()
        {
            Guid = GenerateNewGuid();
        }

        protected string GenerateNewGuid()
        {
            return System.Guid.NewGuid().ToString("N");
        }

        public override PropertyValueCollection GetPropertyValues()
        {
            var propertyValues = base.GetPropertyValues();
            propertyValues.AddPropertyValue("Guid", Guid);
            return propertyValues;
        }

        public override void SetPropertyValues(PropertyValueCollection propertyValues,
            int propertyValuesVersion)
        {
            // Overwrites the identifier generated at construction with the value read from the
            // collection.
            Guid = propertyValues.GetPropertyValueAsString("Guid");
        }
    }
}
