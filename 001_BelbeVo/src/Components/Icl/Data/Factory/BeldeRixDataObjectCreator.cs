using IntercomLib.Objects;
using IntercomLib.Objects.Factory;
using BelbeVo.Components.Icl.Data.CallLog;
using BelbeVo.Components.Icl.Data.Contacts;
using BelbeVo.Components.Icl.Data.Messaging;
using BelbeVo.Components.Icl.Data.Search;

namespace BelbeVo.Components.Icl.Data.Factory
{
    /// <summary>
    /// Maps a link object name to a fresh empty instance ready for SetPropertyValues.
    /// </summary>
    public class BeldeRixDataObjectCreator : IIclObjectCreator
    {
        public IclObject Create(string iclObjectName)
        {
            // The names must match each type's Name exactly, or incoming objects of that type
            // cannot be built.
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
                case "contact.data.valrevio":
                    return new ContactIclDataObject();
                case "contactgroup.data.valrevio":
                    return new ContactGroupIclDataObject();
                case "contactgroupmember.data.valrevio":
                    return new ContactGroupMemberIclDataObject();
                case "phone.item.contact.data.valrevio":
                    return new ContactPhoneItemIclDataObject();
                case "call-log.data.valrevio":
                    return new CallLogIclDataObject();
                case RemoteConversationSearchConversationIclDataObject.DataNameString:
                    return new RemoteConversationSearchConversationIclDataObject();
                case "remote-conversation-search-snippet.data.valrevio":
                    return new RemoteConversationSearchSnippetIclDataObject();
                // An unknown name yields null rather than throwing, so callers must handle null.
                default:
                    return null;
            }
        }
    }
}
