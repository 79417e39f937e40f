/*
 * Orders call log view models newest first for a non-generic sorter. Compare casts both arguments
 * and throws ArgumentNullException if either is null or of another type, then ranks the later
 * DateTime ahead.
 */
using System;
using System.Collections;
using BelbeVo.UI.Controls.CallLog.ViewModel;

namespace BelbeVo.Components.Data.Collections
{
    public class CallLogItemByDateDescComparer : IComparer
    {
        public int Compare(object? x, object? y)
        {
            CallLogItemViewModel? itemA = x as CallLogItemViewModel;
            if (itemA == null)
            {
                throw new ArgumentNullException(nameof(itemA), $"Failed to cast compare itemA ({x}) to {nameof(CallLogItemViewModel)}");
            }

            CallLogItemViewModel? itemB = y as CallLogItemViewModel;
            if (itemB == null)
            {
                throw new ArgumentNullException(nameof(itemB), $"Failed to cast compare itemB ({y}) to {nameof(CallLogItemViewModel)}");
            }

            // An earlier item A returns 1, so it sorts after B. For example, 09:00 against 10:00
            // gives 1, which puts 10:00 first.
            if (itemA.DateTime < itemB.DateTime)
            {
                return 1;
            }
            else if (itemA.DateTime == itemB.DateTime)
            {
                return 0;
            }

            return -1;
        }
    }
}
