/*
 * Filters incoming search data and result notices by the current session id and re-raises the
 * accepted ones as events. InitSearchSession creates a new id, which makes anything tagged with an
 * earlier id stale. DisposeSearchSession clears the id, after which data is dropped. Both entry
 * points raise their event synchronously on the caller's thread, and nothing happens when there
 * are no subscribers.
 */
using System;
using BelbeVo.Components.Icl.SearchService;
using LogLib;

namespace BelbeVo.Components.Icl.SearchService
{
    public class RemoteSearchService<TSearchService> : IRemoteSearchService<TSearchService>, IRemoteSearchService
        where TSearchService : class
    {
        /// <summary>
        /// nameof drops the type argument, so the tag is "RemoteSearchService" for every
        /// TSearchService.
        /// </summary>
        private const string LogTag = nameof(RemoteSearchService<TSearchService>);

        public event EventHandler<RemoteSearchServiceDataEventArgs<TSearchService>>
            OnRemoteSearchServiceDataReceived;

        public event EventHandler<RemoteSearchServiceResultEventArgs> OnRemoteSearchServiceResultReceived;

        public void ProcessSearchData(string searchSessionGuid, TSearchService searchData, bool isLastInBatch)
        {
            // Data needs an exact, case-sensitive match with an active session. With no session,
            // every data chunk is dropped.
            if (string.IsNullOrEmpty(SearchSessionGuid) || !SearchSessionGuid.Equals(searchSessionGuid))
            {
                Log.D(LogTag, () => $"ProcessSearchData: session rejected, current={SearchSessionGuid ?? "{null}"}, incoming={searchSessionGuid ?? "{null}"}, lastInBatch={isLastInBatch}, dataType={typeof(TSearchService).Name}");
                return;
            }

            Log.D(LogTag, () => $"ProcessSearchData: session accepted, session={searchSessionGuid}, lastInBatch={isLastInBatch}, dataType={typeof(TSearchService).Name}");
            this.OnRemoteSearchServiceDataReceived?.Invoke(this,
                new RemoteSearchServiceDataEventArgs<TSearchService>(searchSessionGuid, searchData, isLastInBatch));
        }

        public void ProcessSearchResult(string searchSessionGuid, int searchResultCount, bool hasMoreResults = false)
        {
            // Results are stricter only when they carry an id. A null or empty incoming id is
            // accepted even with no active session. With current "abc", an incoming "xyz" is
            // rejected, while an incoming null passes with a null session id in the event args.
            if (!string.IsNullOrEmpty(searchSessionGuid) &&
                (string.IsNullOrEmpty(SearchSessionGuid) || !SearchSessionGuid.Equals(searchSessionGuid)))
            {
                Log.D(LogTag, () => $"ProcessSearchResult: session rejected, current={SearchSessionGuid ?? "{null}"}, incoming={searchSessionGuid}, resultCount={searchResultCount}, hasMoreResults={hasMoreResults}, dataType={typeof(TSearchService).Name}");
                return;
            }

            Log.D(LogTag, () => $"ProcessSearchResult: session accepted, session={searchSessionGuid ?? "{null}"}, resultCount={searchResultCount}, hasMoreResults={hasMoreResults}, dataType={typeof(TSearchService).Name}");
            this.OnRemoteSearchServiceResultReceived?.Invoke(this,
                new RemoteSearchServiceResultEventArgs(searchSessionGuid, searchResultCount, hasMoreResults));
        }

        public void InitSearchSession()
        {
            // Format "N" gives 32 hex digits with no hyphens. Calling this again replaces the
            // active session, so late data from the previous one is rejected.
            SearchSessionGuid = Guid.NewGuid().ToString("N");
            Log.D(LogTag, () => $"InitSearchSession: session={SearchSessionGuid}, dataType={typeof(TSearchService).Name}");
        }

        public void DisposeSearchSession()
        {
            // With no session there is nothing to clear. An empty string is not null, so it would
            // still be logged and cleared.
            if (SearchSessionGuid == null)
            {
                return;
            }

            Log.D(LogTag, () => $"DisposeSearchSession: previousSession={SearchSessionGuid ?? "{null}"}, dataType={typeof(TSearchService).Name}");
            SearchSessionGuid = null;
        }

        public string SearchSessionGuid { get; private set; }
    }
}
