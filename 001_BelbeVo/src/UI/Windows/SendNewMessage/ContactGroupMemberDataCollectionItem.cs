/*
 * Pairs a contact group member with a flag that marks whether it is the last item of its batch;
 * both values are set once, in the constructor.
 */
using BelbeVo.Components.Data.Contacts;

namespace BelbeVo.UI.Windows.SendNewMessage
{
    public class ContactGroupMemberDataCollectionItem
    {
        public ContactGroupMemberDataCollectionItem(ContactGroupMemberData contactGroupMemberData, bool isLastInBatch)
        {
            ContactGroupMemberData = contactGroupMemberData;
            IsLastInBatch = isLastInBatch;
        }

        public ContactGroupMemberData ContactGroupMemberData { get; }

        public bool IsLastInBatch { get; }
    }
}
