/*
 * Picks the transfer wrapper for a ContactItem by its runtime type. Only ContactPhoneItem is
 * mapped; any other item yields null, which ContactIclDataObject turns into an exception.
 */
using BelbeVo.Components.Data.Contacts;

namespace BelbeVo.Components.Icl.Data.Contacts.Factory
{
    public static class ContactItemIclDataObjectFactory
    {
        public static ContactItemIclDataObject CreateContactItemIclDataObject(ContactItem contactItem)
        {
            if (contactItem is ContactPhoneItem)
            {
                return new ContactPhoneItemIclDataObject(contactItem);
            }
            return null;
        }
    }
}
