/*
 * Maps an incoming object name to a new, empty instance of the matching data object class, which
 * the caller then fills with SetPropertyValues. The names come from each class's DataNameString
 * constant, so the wire name and this lookup stay in step.
 */
using IntercomLib.Objects;
using IntercomLib.Objects.Factory;
using BelbeVo.Components.Icl.Data.CallLog;
using BelbeVo.Components.Icl.Data.Contacts;
using BelbeVo.Components.Icl.Data.Messaging;
using BelbeVo.Components.Icl.Data.Search;

namespace BelbeVo.Components.Icl.Data.Factory
{
    public class BeldeRixDataObjectCreator : IIclObjectCreator
    {
        /// <summary>
        /// Each call builds a new object with its parameterless constructor. Some objects are not
        /// yet filled in: MessageIclDataObject gets no data until SetPropertyValues chooses SMS or
        /// MMS, and MmsPartIclDataObject starts with null data. Because the case labels are
        /// constant strings, two classes with the same DataNameString would stop this switch from
        /// compiling.
        /// </summary>
        public IclObject Create(string iclObjectName)
        {
            switch (iclObjectName)
            {
                case ConversationIclDataObject.DataNameString:
                    return new ConversationIclDataObject();
                case MessageIclDataObject.DataNameString:
                    return new MessageIclDataObject();
                case ConversationMessageIclDataObject.DataNameString:
                    return new ConversationMessageIclDataObject();
                case RecipientAddressIclDataObject.DataNameString:
                    return new RecipientAddressIclDataObject();
                case MmsPartIclDataObject.DataNameString:
                    return new MmsPartIclDataObject();
                case ContactIclDataObject.DataNameString:
                    return new ContactIclDataObject();
                case ContactGroupIclDataObject.DataNameString:
                    return new ContactGroupIclDataObject();
                case ContactGroupMemberIclDataObject.DataNameString:
                    return new ContactGroupMemberIclDataObject();
                case ContactPhoneItemIclDataObject.DataNameString:
                    return new ContactPhoneItemIclDataObject();
                case CallLogIclDataObject.DataNameString:
                    return new CallLogIclDataObject();
                case RemoteConversationSearchConversationIclDataObject.DataNameString:
                    return new RemoteConversationSearchConversationIclDataObject();
                case RemoteConversationSearchSnippetIclDataObject.DataNameString:
                    return new RemoteConversationSearchSnippetIclDataObject();
                // An unknown name returns null instead of throwing, so callers must check the
                // result before using it.
                default:
                    return null;
            }
        }
    }
}
