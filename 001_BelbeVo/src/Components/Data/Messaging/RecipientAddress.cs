namespace BelbeVo.Components.Data.Messaging
{
    /// <summary>
    /// One address of a conversation or contact, with the name and address type shown for it.
    /// </summary>
    public class RecipientAddress
    {
        public string Address { get; set; }
        public string DisplayName { get; set; }
        public string AddressType { get; set; }
    }
}
