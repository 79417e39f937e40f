using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace BelbeVo.Components.Data.Collections;

using BelbeVo.UI.Controls.Conversations.ViewModel;

/// <summary>
/// Compares conversation messages by date.
/// </summary>
public class ConversationMessageItemByDateDescComparer : IComparer
{
    /// <summary>
    /// Compares conversation messages by date.
    /// </summary>
    /// <returns>Sort weight.</returns>
    [SuppressMessage("Usage", "CA2208:Instantiate argument exceptions correctly", Justification = "Indexer")]
    public int Compare(
        object? x,
        object? y)
    {
        // Null or any other type throws ArgumentNullException, so every item in the sorted
        // collection must be this view model.
        if (x is not ConversationMessageItemViewModel itemA)
        {
            throw new ArgumentNullException(nameof(itemA), $"Failed to cast compare {nameof(itemA)} ({x}) to {nameof(ConversationMessageItemViewModel)}");
        }

        if (y is not ConversationMessageItemViewModel itemB)
        {
            throw new ArgumentNullException(nameof(itemB), $"Failed to cast compare {nameof(itemB)} ({y}) to {nameof(ConversationMessageItemViewModel)}");
        }

        // Returns a negative value when x has the later MessageDateTime, so the newest comes first.
        return itemB.MessageDateTime.CompareTo(itemA.MessageDateTime);
    }
}
