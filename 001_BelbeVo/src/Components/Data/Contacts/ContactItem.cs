namespace BelbeVo.Components.Data.Contacts
{
    /// <summary>
    /// One way to reach a contact: the address to send to and a label for its type.
    /// </summary>
    public abstract class ContactItem
    {
        public abstract string GetItemAddress { get; }
        public abstract string GetItemAddressType { get; }
    }
}
