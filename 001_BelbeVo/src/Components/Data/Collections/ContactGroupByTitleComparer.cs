/*
 * Gives a non-generic sort order for contact groups; both casts are checked before any titles are
 * compared, so a bad argument fails first.
 */
using System;
using System.Collections;
using BelbeVo.Components.Data.Contacts;

namespace BelbeVo.Components.Data.Collections
{
    /// <summary>
    /// Orders contact groups by Title, current culture, ignoring case; both arguments must be
    /// ContactGroupData instances.
    /// </summary>
    public class ContactGroupByTitleComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            ContactGroupData itemA = x as ContactGroupData;
            if (itemA == null)
            {
                // A null x and an x of another type both end here, since "as" yields null in
                // either case; the exception names itemA rather than x.
                throw new ArgumentNullException(nameof(itemA), $"Failed to cast compare itemA ({x}) to {nameof(ContactGroupData)}");
            }

            ContactGroupData itemB = y as ContactGroupData;
            if (itemB == null)
            {
                throw new ArgumentNullException(nameof(itemB), $"Failed to cast compare itemB ({y}) to {nameof(ContactGroupData)}");
            }

            // string.Compare puts a null Title before any string, and two null Titles compare as
            // equal.
            return string.Compare(itemA.Title, itemB.Title, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
