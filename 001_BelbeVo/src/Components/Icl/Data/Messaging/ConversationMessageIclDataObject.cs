/*
 * Pairs a conversation object with one message object so that both travel as a single unit,
 * written under the keys "ConversationDataObject" and "MessageDataObject". The parameterless
 * constructor, used by the factory, leaves both references null until SetPropertyValues fills
 * them. The second constructor builds the pair directly for sending.
 */
using System;
using IntercomLib.Objects;
using IntercomLib.Objects.Data;

namespace BelbeVo.Components.Icl.Data.Messaging
{
    public class ConversationMessageIclDataObject : IclDataObject
    {
        public const string DataNameString = "conversation-message.data.valrevio";
        public override int Version => 1;
        public override int VersionMin => Version;
        public override string Name { get; } = DataNameString;

        public ConversationMessageIclDataObject()
        {
        }

        public ConversationMessageIclDataObject(ConversationIclDataObject conversationIclDataObject,
            MessageIclDataObject messageIclDataObject)
        {
            this.ConversationIclDataObject = conversationIclDataObject;
            this.MessageIclDataObject = messageIclDataObject;
        }

        /// <summary>
        /// Private setters mean the pair can change only through the constructor or
        /// SetPropertyValues.
        /// </summary>
        public ConversationIclDataObject ConversationIclDataObject { get; private set; }

        public MessageIclDataObject MessageIclDataObject { get; private set; }

        public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
        {
            // The wire key is "ConversationDataObject", not the property name, and the message
            // uses "MessageDataObject" the same way. Both keys must match the ones
            // GetPropertyValues writes.
            this.ConversationIclDataObject =
                propertyValues.GetPropertyValueAsIclObject<ConversationIclDataObject>("ConversationDataObject");
            this.MessageIclDataObject =
                propertyValues.GetPropertyValueAsIclObject<MessageIclDataObject>("MessageDataObject");
        }

        public override PropertyValueCollection GetPropertyValues()
        {
            var pvc = base.GetPropertyValues();
            pvc.AddPropertyValue("ConversationDataObject", this.ConversationIclDataObject);
            pvc.AddPropertyValue("MessageDataObject", this.MessageIclDataObject);
            return pvc;
        }
    }
}
