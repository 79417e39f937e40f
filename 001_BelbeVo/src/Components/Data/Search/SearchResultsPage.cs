/*
 * One page of search results plus a flag for further pages. ReturnedCount is 0 when Results is set
 * to null.
 */
using System;
using System.Collections.Generic;

namespace BelbeVo.Components.Data.Search
{
    public class SearchResultsPage<T>
    {
        public IReadOnlyList<T> Results { get; set; } = Array.Empty<T>();

        public bool HasMoreResults { get; set; }

        public int ReturnedCount => Results?.Count ?? 0;
    }
}
