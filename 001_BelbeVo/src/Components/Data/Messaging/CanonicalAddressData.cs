namespace BelbeVo.Components.Data.Messaging
{
    /// <summary>
    /// A conversation address with the phone's canonical address id (null when not known yet).
    /// </summary>
    public class CanonicalAddressData
    {
        public long? Id { get; set; }
        public RecipientAddress ConversationAddress { get; set; }
    }
}
