/*
 * Sorts contact list item view models by their recipient's display name, case-insensitively under
 * the current culture, for a non-generic IComparer consumer.
 */
using System;
using System.Collections;
using BelbeVo.UI.Controls.Contacts.ViewModel;

namespace BelbeVo.Components.Data.Collections
{
    public class ContactListItemByDisplayNameComparer : IComparer
    {
        public int Compare(object? x, object? y)
        {
            ContactListItemViewModel? itemA = x as ContactListItemViewModel;
            if (itemA == null)
            {
                throw new ArgumentNullException(nameof(itemA), $"Failed to cast compare itemA ({x}) to {nameof(ContactListItemViewModel)}");
            }

            ContactListItemViewModel? itemB = y as ContactListItemViewModel;
            if (itemB == null)
            {
                throw new ArgumentNullException(nameof(itemB), $"Failed to cast compare itemB ({y}) to {nameof(ContactListItemViewModel)}");
            }

            // Each item needs a non-null Recipient, since DisplayName is read through it. A null
            // DisplayName itself sorts before any name.
            return string.Compare(itemA.Recipient.DisplayName, itemB.Recipient.DisplayName, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
