/*
 * Abstract command holding a tag, a timestamp, a source, a message text and a free-form data
 * string, mapping each one-to-one to a property value of the same name.
 */
using System;

namespace IntercomLib.Objects.Commands.Icl
{
    public abstract class MessageCommandBase : IclCommand
    {
        protected const string CommandNameStringBase = "message.icl";

        public int Tag { get; set; }
        public DateTime TimeStamp { get; set; }
        public string Source { get; set; }
        public string Message { get; set; }

        public string Data { get; set; }

        /// <summary>
        /// Does not call base.SetPropertyValues, so the Guid generated at construction is kept
        /// rather than read from the collection.
        /// </summary>
        public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
        {
            Tag = propertyValues.GetPropertyValueAsInt("Tag", 0);
            // A missing timestamp reads as DateTime.MinValue and a missing tag as 0.
            TimeStamp = propertyValues.GetPropertyValueAsDateTime("TimeStamp", DateTime.MinValue);
            Source = propertyValues.GetPropertyValueAsString("Source");
            Message = propertyValues.GetPropertyValueAsString("Message");

            Data = propertyValues.GetPropertyValueAsString("Data");
        }

        public override PropertyValueCollection GetPropertyValues()
        {
            // Starts from a fresh collection named after the command instead of
            // base.GetPropertyValues, so no 'Guid' property is written.
            var propertyValueCollection = new PropertyValueCollection(Name);

            propertyValueCollection.AddPropertyValue("Tag", Tag);
            propertyValueCollection.AddPropertyValue("TimeStamp", TimeStamp);
            propertyValueCollection.AddPropertyValue("Source", Source);
            propertyValueCollection.AddPropertyValue("Message", Message);

            propertyValueCollection.AddPropertyValue("Data", Data);

            return propertyValueCollection;
        }
    }
}
