/*
 * Immutable event payload naming one changed conversation by its Android id and its repository id,
 * along with the repository ids of its affected messages and the sync style to apply.
 */
namespace BelbeVo.Components.Service
{
    public sealed class ConversationMessagesChangedEventArgs : global::System.EventArgs
    {
        public ConversationMessagesChangedEventArgs(long androidConversationId, uint conversationRepositoryId,
            global::System.Collections.Generic.IReadOnlyCollection<uint> messageRepositoryIds,
            Components.Data.DataObjectSyncStyle syncStyle)
        {
            AndroidConversationId = androidConversationId;
            ConversationRepositoryId = conversationRepositoryId;
            // The collection reference is stored as given, so a later change by its owner shows
            // through this property.
            MessageRepositoryIds = messageRepositoryIds;
            SyncStyle = syncStyle;
        }

        public long AndroidConversationId { get; }
        public uint ConversationRepositoryId { get; }
        public global::System.Collections.Generic.IReadOnlyCollection<uint> MessageRepositoryIds { get; }
        public Components.Data.DataObjectSyncStyle SyncStyle { get; }
    }
}
