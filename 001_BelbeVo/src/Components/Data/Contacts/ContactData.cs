using System.Collections.Generic;

namespace BelbeVo.Components.Data.Contacts
{
    /// <summary>
    /// A phone contact with its items (phone numbers); Id is the Android contact id.
    /// </summary>
    public class ContactData
    {
        private readonly List<ContactItem> _contactItems = new List<ContactItem>();

        public long Id { get; set; }
        public string DisplayName { get; set; }
        public IEnumerable<ContactItem> ContactItems => _contactItems;

        public void AddContactItem(ContactItem contactItem)
        {
            _contactItems.Add(contactItem);
        }
    }
}
