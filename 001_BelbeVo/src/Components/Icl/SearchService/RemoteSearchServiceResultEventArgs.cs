/*
 * Immutable event payload for a search result notice: the session id, which may be null, the
 * result count, and whether more results are pending.
 */
using System;

namespace BelbeVo.Components.Icl.SearchService
{
    public class RemoteSearchServiceResultEventArgs : EventArgs
    {
        public int SearchResultCount { get; }
        public string SearchSessionGuid { get; }
        public bool HasMoreResults { get; }

        public RemoteSearchServiceResultEventArgs(string searchSessionGuid, int searchResultCount, bool hasMoreResults = false)
        {
            this.SearchSessionGuid = searchSessionGuid;
            this.SearchResultCount = searchResultCount;
            this.HasMoreResults = hasMoreResults;
        }
    }
}
