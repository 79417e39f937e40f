/*
 * Sorts contact group member view models alphabetically by DisplayName, ignoring case under the
 * current culture, for a non-generic IComparer consumer.
 */
using System;
using System.Collections;
using BelbeVo.UI.Windows.SendNewMessage.ViewModel;

namespace BelbeVo.Components.Data.Collections
{
    /// <summary>
    /// Note this makes the sorting case insensitive
    /// </summary>
    public class ContactGroupMemberByDisplayNameComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            ContactGroupMemberViewModel? itemA = x as ContactGroupMemberViewModel;
            if (itemA == null)
            {
                // The as cast turns both a null argument and one of another type into null, so
                // either case throws here and a mixed list cannot be sorted.
                throw new ArgumentNullException(nameof(itemA), $"Failed to cast compare itemA ({x}) to {nameof(ContactGroupMemberViewModel)}");
            }

            ContactGroupMemberViewModel? itemB = y as ContactGroupMemberViewModel;
            if (itemB == null)
            {
                throw new ArgumentNullException(nameof(itemB), $"Failed to cast compare itemB ({y}) to {nameof(ContactGroupMemberViewModel)}");
            }

            // string.Compare ranks a null DisplayName before any string, and treats "anna" and
            // "Anna" as equal.
            return string.Compare(itemA.DisplayName, itemB.DisplayName, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
