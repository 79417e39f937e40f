namespace BelbeVo.Components.Data.Contacts
{
    /// <summary>
    /// A contact's membership in a group.
    /// </summary>
    public class ContactGroupMemberData
    {
        public long Id { get; set; }
        public ContactGroupData ContactGroupData { get; set; }
        public ContactData ContactData { get; set; }
    }
}
