/*
 * Carries one ConversationData as named property values in both directions. SetPropertyValues
 * reads scalar fields with fallbacks and rebuilds the address array from a nested object list.
 * GetPropertyValues writes the same keys on top of the base values, wrapping each address in a
 * RecipientAddressIclDataObject.
 */
using System;
using System.Linq;
using IntercomLib.Objects;
using IntercomLib.Objects.Data;
using BelbeVo.Components.Data;
using BelbeVo.Components.Data.Messaging;

namespace BelbeVo.Components.Icl.Data.Messaging
{
    public class ConversationIclDataObject : IclDataObject<ConversationData>
    {
        public const string DataNameString = "conversation.data.valrevio";
        public override int Version => 1;
        public override int VersionMin => Version;
        public override string Name { get; } = DataNameString;

        public DataObjectState DataObjectState { get; set; }

        public ConversationIclDataObject()
        {
            this.DataObject = new ConversationData();
        }

        public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
        {
            // A missing state reads as -1 and is cast to DataObjectState as it is, without
            // checking that the value is defined.
            this.DataObjectState = (DataObjectState)(propertyValues.GetPropertyValueAsInt("DataObjectState", -1));
            // Fallbacks when a key is absent: Id -1, Read true, Date DateTime.MinValue,
            // MessageCount 0.
            this.DataObject.Id = propertyValues.GetPropertyValueAsLong("Id", -1L);
            this.DataObject.Read = propertyValues.GetPropertyValueAsBool("Read", true);
            this.DataObject.Date = propertyValues.GetPropertyValueAsDateTime("Date", DateTime.MinValue);
            this.DataObject.MessageCount = propertyValues.GetPropertyValueAsInt("MessageCount", 0);
            this.DataObject.LastMessagePreview = propertyValues.GetPropertyValueAsString("LastMessagePreview");
            this.DataObject.LastMessageId = propertyValues.GetPropertyValueAsLong("LastMessageId");
            this.DataObject.LastMessageType = propertyValues.GetPropertyValueAsInt("LastMessageType");

            var addresses = propertyValues.GetPropertyValueAsIclObjectList("Addresses");
            // Unlike the scalar fields, Addresses is required. A conversation sent without it is
            // rejected rather than left with no addresses.
            if (addresses == null)
            {
                throw new PropertyValueNotFoundException("Addresses");
            }
            // Every child is cast directly to RecipientAddressIclDataObject, so a child of any
            // other type throws InvalidCastException. The array holds the wrappers' own
            // CanonicalAddressData instances, not copies.
            this.DataObject.Addresses = addresses.GetChildElements()
                .Select(x => ((RecipientAddressIclDataObject)x.IclObject).DataObject).ToArray();
        }

        public override PropertyValueCollection GetPropertyValues()
        {
            // The base collection comes first, and this object's keys are added to it.
            var pvc = base.GetPropertyValues();
            pvc.AddPropertyValue("DataObjectState", (int)this.DataObjectState);
            pvc.AddPropertyValue("Id", this.DataObject.Id);
            pvc.AddPropertyValue("Read", this.DataObject.Read);
            pvc.AddPropertyValue("Date", this.DataObject.Date);
            pvc.AddPropertyValue("MessageCount", this.DataObject.MessageCount);
            pvc.AddPropertyValue("LastMessagePreview", this.DataObject.LastMessagePreview);
            pvc.AddPropertyValue("LastMessageId", this.DataObject.LastMessageId);
            // The cast makes the value go through the nullable long overload. On reading, the
            // value comes back through GetPropertyValueAsInt.
            pvc.AddPropertyValue("LastMessageType", (long?)this.DataObject.LastMessageType);
            // Addresses must not be null here, because Select on null throws. Each wrapper shares
            // its CanonicalAddressData instance with this conversation.
            pvc.AddPropertyValue("Addresses", this.DataObject.Addresses.Select(recipientAddressData => new RecipientAddressIclDataObject(recipientAddressData)));
            return pvc;
        }
    }
}
