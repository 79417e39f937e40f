/*
 * Sorts recipient view models alphabetically by DisplayName, ignoring case under the current
 * culture, for a non-generic IComparer consumer.
 */
using System;
using System.Collections;
using BelbeVo.UI.Windows.SendNewMessage.ViewModel;

namespace BelbeVo.Components.Data.Collections
{
    /// <summary>
    /// Note this makes the sorting case insensitive
    /// </summary>
    public class RecipientByDisplayNameComparer : IComparer
    {
        public int Compare(object? x, object? y)
        {
            RecipientViewModel? itemA = x as RecipientViewModel;
            if (itemA == null)
            {
                // The as cast turns both a null argument and a non-recipient argument into null,
                // so either case throws here.
                throw new ArgumentNullException(nameof(itemA), $"Failed to cast compare itemA ({x}) to {nameof(RecipientViewModel)}");
            }

            RecipientViewModel? itemB = y as RecipientViewModel;
            if (itemB == null)
            {
                throw new ArgumentNullException(nameof(itemB), $"Failed to cast compare itemB ({y}) to {nameof(RecipientViewModel)}");
            }

            // Names that differ only in case return 0, so their relative order depends on whether
            // the sort is stable.
            return string.Compare(itemA.DisplayName, itemB.DisplayName, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
