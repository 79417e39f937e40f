/*
 * Sorts conversation list view models newest first by LastMessageDateTime, for non-generic
 * sorting. Anything that is not a ConversationListItemViewModel, including null, throws
 * ArgumentNullException.
 */
using System;
using System.Collections;
using BelbeVo.UI.Controls.Conversations.ViewModel;

namespace BelbeVo.Components.Data.Collections
{
	public class ConversationListItemByDateDescComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			var itemA = x as ConversationListItemViewModel;
			if (itemA == null)
			{
				throw new ArgumentNullException(nameof(itemA), $"Failed to cast compare itemA ({x}) to {nameof(ConversationListItemViewModel)}");
			}

			var itemB = y as ConversationListItemViewModel;
			if (itemB == null)
			{
				throw new ArgumentNullException(nameof(itemB), $"Failed to cast compare itemB ({y}) to {nameof(ConversationListItemViewModel)}");
			}

			// If x is older than y, the result is 1, so x sorts after y.
			if (itemA.LastMessageDateTime < itemB.LastMessageDateTime)
				return 1;
			if (itemA.LastMessageDateTime == itemB.LastMessageDateTime)
				return 0;

			return -1;
		}
	}
}
