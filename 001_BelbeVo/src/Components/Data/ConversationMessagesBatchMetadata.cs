/*
 * Immutable bundle of batch details that goes with a conversation message when it is added or
 * updated. The constructor sets every property, and nothing can change them afterwards.
 */
using BelbeVo.UI.Controls.Conversations;

namespace BelbeVo.Components.Data
{
    public class ConversationMessagesBatchMetadata
    {
        public int IsLastInBatch { get; }

        public bool IsBatchEnd { get; }

        public long RefreshNonce { get; }

        public DataObjectSyncStyle SyncStyle { get; }

        public DataObjectRelativePosition Position { get; }

        public ConversationMessagesBatchMetadata(int isLastInBatch, bool isBatchEnd, long refreshNonce, DataObjectSyncStyle syncStyle, DataObjectRelativePosition position)
        {
            IsLastInBatch = isLastInBatch;
            IsBatchEnd = isBatchEnd;
            RefreshNonce = refreshNonce;
            SyncStyle = syncStyle;
            Position = position;
        }

        /// <summary>
        /// Shared instance with IsLastInBatch and RefreshNonce at -1, IsBatchEnd true, RandomSync
        /// style and LastMessage position. The online message update command passes it for every
        /// message it adds or updates.
        /// </summary>
        public static ConversationMessagesBatchMetadata Default { get; } = new ConversationMessagesBatchMetadata(-1, true, -1, DataObjectSyncStyle.RandomSync, DataObjectRelativePosition.LastMessage);
    }
}
