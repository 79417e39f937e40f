using System;
using System.Collections.Generic;
using System.Linq;

namespace BelbeVo.UI.Controls
{
    public static class GroupByHelpers
    {
        /// <summary>
        /// Returns groups of adjacent elements in a sequence which have the same
        /// key. Note that the same key can appear multiple times within the overall
        /// sequence (unlike the regular GroupBy method) - each time the key changes
        /// a new group will be returned.
        /// </summary>
        public static IEnumerable<IGrouping<TKey, TSource>> GroupAdjacent<TSource, TKey>(
            this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            // The first flag keeps an empty source from yielding anything, and it keeps the
            // default lastKey from ever being compared.
            var first = true;
            var lastKey = default(TKey);
            var group = new List<TSource>();
            foreach (var item in source)
            {
                // Keys after the first must not be null, because Equals is called on them.
                var key = keySelector(item);
                if (first)
                {
                    group.Add(item);
                    lastKey = key;
                    first = false;
                }
                else if (!key.Equals(lastKey))
                {
                    // When the key changes, the finished group is emitted and a fresh list is
                    // started, because the emitted group keeps its list. Keys A,A,B,A give
                    // [A,A],[B],[A].
                    yield return new GroupOfAdjacent<TSource, TKey>(group, lastKey);
                    group = new List<TSource>();
                    group.Add(item);
                    lastKey = key;
                }
                else
                {
                    group.Add(item);
                    lastKey = key;
                }
            }
            // Emits the final group. This is skipped only when the source was empty.
            if (!first)
            {
                yield return new GroupOfAdjacent<TSource, TKey>(group, lastKey);
            }
        }

    }

    /// <summary>
    /// Grouping that wraps the list it is given, without copying it.
    /// </summary>
    public class GroupOfAdjacent<TSource, TKey> : IEnumerable<TSource>, IGrouping<TKey, TSource>
    {
        /// <summary>
        /// <para>
        /// Key of the group -- used for all items in the group.
        /// </para>
        /// </summary>
        public TKey Key { get; set; }

        /// <summary>
        /// <para>
        /// Items of the group.
        /// </para>
        /// </summary>
        private List<TSource> GroupList { get; set; }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<TSource>) this).GetEnumerator();
        }

        IEnumerator<TSource> IEnumerable<TSource>.GetEnumerator()
        {
            foreach (var s in GroupList)
            {
                yield return s;
            }
        }

        public GroupOfAdjacent(List<TSource> source, TKey key)
        {
            GroupList = source;
            Key = key;
        }
    }
}
