using System;

namespace BelbeVo.Components.Data.Messaging
{
    /// <summary>
    /// A conversation as the phone reports it: Id is the Android conversation id, null for a
    /// conversation the phone has not created yet.
    /// </summary>
    public class ConversationData
    {
        public long? Id { get; set; }
        public bool Read { get; set; }
        public DateTime Date { get; set; }
        public int MessageCount { get; set; }
        public string LastMessagePreview { get; set; }
        public long? LastMessageId { get; set; }
        public int? LastMessageType { get; set; }
        public CanonicalAddressData[] Addresses { get; set; }
    }
}
