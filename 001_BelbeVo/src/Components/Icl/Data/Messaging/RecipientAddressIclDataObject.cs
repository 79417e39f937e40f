/*
 * Maps one CanonicalAddressData, an id plus the nested address and display name, to and from
 * property values. SetPropertyValues writes into the existing object in place instead of replacing
 * it.
 */
using System;
using IntercomLib.Objects;
using IntercomLib.Objects.Data;
using BelbeVo.Components.Data.Messaging;

namespace BelbeVo.Components.Icl.Data.Messaging
{
    public class RecipientAddressIclDataObject : IclDataObject<CanonicalAddressData>
    {
        public const string DataNameString = "recipient-address.data.valrevio";
        public override int Version => 1;
        public override int VersionMin => Version;
        public override string Name { get; } = DataNameString;

        /// <summary>
        /// The nested RecipientAddress is created here because SetPropertyValues assigns into it
        /// and would otherwise throw NullReferenceException.
        /// </summary>
        public RecipientAddressIclDataObject()
        {
            this.DataObject = new CanonicalAddressData
            {
                ConversationAddress = new RecipientAddress()
            };
        }

        /// <summary>
        /// Wraps the caller's object directly. Calling SetPropertyValues later overwrites that same
        /// instance, and ConversationAddress must be non-null for both directions to work.
        /// </summary>
        public RecipientAddressIclDataObject(CanonicalAddressData recipientAddressData)
        {
            this.DataObject = recipientAddressData;
        }

        public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
        {
            // A missing Id reads as -1.
            this.DataObject.Id = propertyValues.GetPropertyValueAsLong("Id", -1L);
            this.DataObject.ConversationAddress.Address = propertyValues.GetPropertyValueAsString("Address");
            this.DataObject.ConversationAddress.DisplayName = propertyValues.GetPropertyValueAsString("DisplayName");
        }

        public override PropertyValueCollection GetPropertyValues()
        {
            var pvc = base.GetPropertyValues();
            pvc.AddPropertyValue("Id", this.DataObject.Id);
            pvc.AddPropertyValue("Address", this.DataObject.ConversationAddress.Address);
            pvc.AddPropertyValue("DisplayName", this.DataObject.ConversationAddress.DisplayName);
            return pvc;
        }
    }
}
