/*
 * Orders conversation message view models oldest first. Ties on MessageDateTime are broken by
 * RepositoryId, so messages with the same timestamp keep insertion order. A null argument or one
 * of another type throws ArgumentNullException.
 */
using System;
using System.Collections;
using BelbeVo.UI.Controls.Conversations.ViewModel;

namespace BelbeVo.Components.Data.Collections
{
    public class ConversationMessageItemByDateAscComparer : IComparer
    {
        public int Compare(object? x, object? y)
        {
            ConversationMessageItemViewModel? itemA = x as ConversationMessageItemViewModel;
            if (itemA == null)
            {
                throw new ArgumentNullException(nameof(itemA), $"Failed to cast compare itemA ({x}) to {nameof(ConversationMessageItemViewModel)}");
            }

            ConversationMessageItemViewModel? itemB = y as ConversationMessageItemViewModel;
            if (itemB == null)
            {
                throw new ArgumentNullException(nameof(itemB), $"Failed to cast compare itemB ({y}) to {nameof(ConversationMessageItemViewModel)}");
            }

            // An earlier timestamp returns -1 and so sorts first, the reverse of the call log
            // ordering.
            if (itemA.MessageDateTime < itemB.MessageDateTime)
            {
                return -1;
            }
            else if (itemA.MessageDateTime > itemB.MessageDateTime)
            {
                return 1;
            }

            // The message date times are the same so compare the record id if possible as increments on insert
            if (itemA.RepositoryId == itemB.RepositoryId)
            {
                return 0;
            }   
            // A null RepositoryId ranks before any assigned id. Two null ids have already returned
            // 0 above.
            if (itemA.RepositoryId == null)
            {
                return -1;
            }
            if (itemB.RepositoryId == null)
            {
                return 1;
            }
            // For example, equal times with ids 7 and 9 give -1, so record 7 precedes record 9.
            if (itemA.RepositoryId < itemB.RepositoryId)
            {
                return -1;
            }
            return 1;
        }
    }
}
