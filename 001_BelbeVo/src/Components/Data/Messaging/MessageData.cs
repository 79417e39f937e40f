using System;

namespace BelbeVo.Components.Data.Messaging
{
    /// <summary>
    /// A message as the phone reports it: Id and ConversationId are the Android ids, null for a
    /// message not yet known to the phone.
    /// </summary>
    public abstract class MessageData
    {
        public long? Id { get; set; }
        public long? ConversationId { get; set; }
        public MessageFolderType MessageFolderType { get; set; }
        public bool Read { get; set; }
        public DateTime Date { get; set; }
        public abstract MessageType MessageType { get; }
    }
}
