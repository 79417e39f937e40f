/*
 * Converts one message to and from property values. The stored MessageType decides which concrete
 * class is built, SmsMessageData or MmsMessageData. The fields common to both are read with the
 * same fallbacks in each branch. SMS adds a string body, while MMS builds its parts from a nested
 * list of MmsPartIclDataObject children. Writing emits the common fields plus the SMS body, and
 * throws on any other message type.
 */
using System;
using IntercomLib.Objects;
using IntercomLib.Objects.Data;
using BelbeVo.Components.Data;
using BelbeVo.Components.Data.Messaging;

namespace BelbeVo.Components.Icl.Data.Messaging
{
    public class MessageIclDataObject : IclDataObject<MessageData>
    {
        public const string DataNameString = "message.data.valrevio";
        public override int Version => 1;
        public override int VersionMin => Version;
        public override string Name { get; } = DataNameString;

        public DataObjectState DataObjectState { get; set; }

        public override void SetPropertyValues(PropertyValueCollection propertyValues, int propertyValuesVersion)
        {
            // A missing state reads as -1 and is cast without checking that the value is defined.
            this.DataObjectState = (DataObjectState)propertyValues.GetPropertyValueAsInt("DataObjectState", -1);

            // A missing MessageType reads as -1, which matches no case, so it ends in the
            // PropertyValuesException below.
            var messageType = (MessageType)propertyValues.GetPropertyValueAsInt("MessageType", -1);

            switch (messageType)
            {
                // Common fallbacks when a key is absent: Id and ConversationId -1,
                // MessageFolderType -1 cast as it is, Read true, Date DateTime.MinValue.
                case MessageType.Sms:
                    this.DataObject = new SmsMessageData
                    {
                        Id = propertyValues.GetPropertyValueAsLong("Id", -1L),
                        ConversationId = propertyValues.GetPropertyValueAsLong("ConversationId", -1L),
                        MessageFolderType = (MessageFolderType)(propertyValues.GetPropertyValueAsInt("MessageFolderType", -1)),
                        Read = propertyValues.GetPropertyValueAsBool("Read", true),
                        Date = propertyValues.GetPropertyValueAsDateTime("Date", DateTime.MinValue),
                        Body = propertyValues.GetPropertyValueAsString("Body")
                    };
                    break;
                case MessageType.Mms:
                    var dataObj = new MmsMessageData
                    {
                        Id = propertyValues.GetPropertyValueAsLong("Id", -1L),
                        ConversationId = propertyValues.GetPropertyValueAsLong("ConversationId", -1L),
                        MessageFolderType = (MessageFolderType)(propertyValues.GetPropertyValueAsInt("MessageFolderType", -1)),
                        Read = propertyValues.GetPropertyValueAsBool("Read", true),
                        Date = propertyValues.GetPropertyValueAsDateTime("Date", DateTime.MinValue)
                    };
                    // The parts list is required for MMS. Without it the whole message is
                    // rejected.
                    var mmsParts = propertyValues.GetPropertyValueAsIclObjectList("MmsParts");
                    if (mmsParts == null)
                    {
                        throw new PropertyValueNotFoundException("MmsParts");
                    }
                    foreach (var propertyValueIclObject in mmsParts.GetChildElements())
                    {
                        // Children that are not MMS parts are skipped silently. The remaining
                        // parts are added in list order.
                        if (propertyValueIclObject.IclObject is MmsPartIclDataObject mmsPartDataObject)
                        {
                            dataObj.AddMmsPart(mmsPartDataObject.DataObject);
                        }
                    }
                    // The MMS object is published only after all its parts are added. If an
                    // exception is thrown earlier, DataObject keeps its previous value.
                    this.DataObject = dataObj;
                    break;
                default:
                    throw new PropertyValuesException($"Unknown MessageType: {messageType}");
            }
        }

        public override PropertyValueCollection GetPropertyValues()
        {
            var pvc = base.GetPropertyValues();
            pvc.AddPropertyValue("DataObjectState", (int)this.DataObjectState);
            pvc.AddPropertyValue("Id", this.DataObject.Id);
            pvc.AddPropertyValue("ConversationId", this.DataObject.ConversationId);
            pvc.AddPropertyValue("MessageType", (int)this.DataObject.MessageType);
            pvc.AddPropertyValue("MessageFolderType", (int)this.DataObject.MessageFolderType);
            pvc.AddPropertyValue("Read", this.DataObject.Read);
            pvc.AddPropertyValue("Date", this.DataObject.Date);

            // MessageType comes from the concrete data class, so the cast below matches the SMS
            // branch that was chosen on reading.
            switch (this.DataObject.MessageType)
            {
                case MessageType.Sms:
                    var smsMessageData = (SmsMessageData)this.DataObject;
                    pvc.AddPropertyValue("Body", smsMessageData.Body);
                    break;
                case MessageType.Mms:
                    break;
                default:
                    // Any message type other than SMS or MMS fails here, after the common fields
                    // have already been added to pvc.
                    throw new ArgumentOutOfRangeException();
            }

            return pvc;
        }
    }
}
