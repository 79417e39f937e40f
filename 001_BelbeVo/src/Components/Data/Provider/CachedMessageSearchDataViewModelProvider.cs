/*
 * Runs searches over cached messages in two scopes and pushes the results into two view models
 * that this provider creates and owns. The global scope searches every conversation in pages of
 * 50, and the conversation scope searches one conversation for up to 500 rows. Each scope has a
 * version counter. Starting or clearing a search increments it, and every awaited result whose
 * captured version no longer matches is dropped, so a slow earlier query cannot overwrite a newer
 * one. Repository calls run through Task.Run, and view models are updated after the await. Global
 * paging keeps an offset that each new search resets and each kept page advances.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using BelbeVo.Components.Data.Repository.Interfaces;
using BelbeVo.Components.Data.Search;
using BelbeVo.Extensions;
using BelbeVo.UI.Controls.Messaging.Search.ViewModel;

using LogLib;

namespace BelbeVo.Components.Data.Provider;

public class CachedMessageSearchDataViewModelProvider {
    private const string Tag = "CachedSearchProvider";

    private readonly ICachedMessageSearchRepository _searchRepository;

    /// <summary>
    /// Generation counter for global searches. Execute, Invalidate and Clear increment it, while
    /// load-more only reads it, so starting a new search discards a load-more that is still
    /// running.
    /// </summary>
    private int _globalSearchVersion;
    /// <summary>
    /// Offset of the next global page: 0 after a reset, 50 after the first page, 100 after one
    /// load-more.
    /// </summary>
    private int _globalSearchOffset;
    /// <summary>
    /// Generation counter for conversation searches. The refresh method only reads it, so a refresh
    /// never cancels a full search.
    /// </summary>
    private int _conversationSearchVersion;

    private const int GlobalSearchLimit = 50;
    private const int ConversationSearchLimit = 500;

    public CachedMessageSearchDataViewModelProvider(ICachedMessageSearchRepository searchRepository) {
        _searchRepository = searchRepository;

        GlobalSearchViewModel = new CachedMessageSearchResultsViewModel();
        ConversationSearchViewModel = new ConversationSearchViewModel();
    }

    #region Public Properties

    public CachedMessageSearchResultsViewModel GlobalSearchViewModel { get; }

    public ConversationSearchViewModel ConversationSearchViewModel { get; }

    #endregion

    #region Public Methods

    /// <summary>
    /// Only bumps the version, so results still in flight are ignored; the view model itself is
    /// left as it is.
    /// </summary>
    public void InvalidateGlobalSearch() {
        Interlocked.Increment(ref _globalSearchVersion);
    }

    public void InvalidateConversationSearch() {
        Interlocked.Increment(ref _conversationSearchVersion);
    }

    /// <summary>
    /// Discards the task; callers that must await completion use ExecuteGlobalSearchAsync.
    /// </summary>
    public void ExecuteGlobalSearch(uint registeredDeviceId, string query) {
        _ = ExecuteGlobalSearchAsync(registeredDeviceId, query);
    }

    public async Task ExecuteGlobalSearchAsync(uint registeredDeviceId, string query) {
        Log.D(Tag, () => "ExecuteGlobalSearch: query=" + query);

        // A blank query clears the scope, which also invalidates any search still in flight.
        if (string.IsNullOrWhiteSpace(query)) {
            ClearGlobalSearch();
            return;
        }

        // The version is captured after incrementing, so this call owns the newest generation.
        int searchVersion = Interlocked.Increment(ref _globalSearchVersion);
        GlobalSearchViewModel.SearchQuery = query;
        GlobalSearchViewModel.IsSearching = true;
        GlobalSearchViewModel.HasNoResults = false;
        GlobalSearchViewModel.HasMoreResults = false;
        GlobalSearchViewModel.SelectedItem = null;

        try {
            // The offset is reset before the fetch because this is a fresh search starting at page
            // zero.
            _globalSearchOffset = 0;

            SearchResultsPage<CachedMessageSearchResultViewModel> page = await Task.Run(() => SearchGlobalResults(registeredDeviceId, query, 0));

            // A newer search or a clear happened during the await, so this page is dropped.
            if (searchVersion != Volatile.Read(ref _globalSearchVersion)) {
                return;
            }

            // The offset advances by the requested limit rather than by the number of rows shown,
            // since collapsing can remove rows from the page.
            _globalSearchOffset += GlobalSearchLimit;
            // The collection is replaced rather than cleared and refilled.
            GlobalSearchViewModel.Items = new ObservableCollection<CachedMessageSearchResultViewModel>(page.Results);
            GlobalSearchViewModel.HasNoResults = page.Results.Count == 0;
            GlobalSearchViewModel.HasMoreResults = page.HasMoreResults;
        }
        catch (Exception ex) {
            Log.E(Tag, "ExecuteGlobalSearch failed.", ex);

            // A failure from a stale search must not wipe the results of the newer one.
            if (searchVersion != Volatile.Read(ref _globalSearchVersion)) {
                return;
            }

            GlobalSearchViewModel.Items.ClearOnUiThread();
            GlobalSearchViewModel.HasNoResults = true;
            GlobalSearchViewModel.HasMoreResults = false;
        }
        finally {
            // Only the newest generation turns IsSearching off; otherwise a stale search would
            // clear the flag while a newer one is still running.
            if (searchVersion == Volatile.Read(ref _globalSearchVersion)) {
                GlobalSearchViewModel.IsSearching = false;
            }
        }
    }

    /// <summary>
    /// preferredMessageRepositoryId is handed to SetResults together with the results.
    /// </summary>
    public async Task ExecuteConversationSearchAsync(uint registeredDeviceId, uint conversationRepositoryId, string query, long? preferredMessageRepositoryId = null) {
        Log.D(Tag, () => $"ExecuteConversationSearch: rId={conversationRepositoryId}, query={query}, preferredMessageRepositoryId={(preferredMessageRepositoryId.HasValue ? preferredMessageRepositoryId.Value.ToString() : "{null}")}");

        if (string.IsNullOrWhiteSpace(query)) {
            ClearConversationSearch();
            return;
        }

        int searchVersion = Interlocked.Increment(ref _conversationSearchVersion);
        ConversationSearchViewModel.SearchText = query;

        try {
            // The conversation search always starts at offset 0; this scope has no load-more.
            SearchResultsPage<CachedMessageSearchResult> page = await Task.Run(() => SearchConversationResults(registeredDeviceId, conversationRepositoryId, query));

            if (searchVersion != Volatile.Read(ref _conversationSearchVersion)) {
                return;
            }

            ConversationSearchViewModel.SetResults(page.Results, preferredMessageRepositoryId, hasMoreResults: page.HasMoreResults);
        }
        catch (Exception ex) {
            Log.E(Tag, "ExecuteConversationSearch failed.", ex);

            if (searchVersion != Volatile.Read(ref _conversationSearchVersion)) {
                return;
            }

            // On failure of the current generation the conversation results are emptied.
            ConversationSearchViewModel.Clear();
        }
    }

    /// <summary>
    /// Updates the current conversation results for messages that changed, without running the
    /// whole search again. Empty input, null input or a blank query does nothing.
    /// </summary>
    public async Task RefreshConversationSearchForMessages(uint registeredDeviceId, uint conversationRepositoryId, string query, IReadOnlyCollection<uint> messageRepositoryIds) {
        Log.D(Tag, () => $"RefreshConversationSearchForMessages: rId={conversationRepositoryId}, changedMessages={messageRepositoryIds?.Count ?? 0}, changedMessageIds={(messageRepositoryIds == null ? "{null}" : string.Join(",", messageRepositoryIds))}, query={query}");

        if (string.IsNullOrWhiteSpace(query) || messageRepositoryIds == null || messageRepositoryIds.Count == 0) {
            return;
        }

        // The version is read rather than incremented. If a full search starts during the await,
        // this refresh is discarded.
        int searchVersion = Volatile.Read(ref _conversationSearchVersion);
        HashSet<uint> changedMessageRepositoryIds = new HashSet<uint>(messageRepositoryIds);
        // Drops every current row for a changed message. Rows without a message id are kept. The
        // cast matches the long? ids on results against the uint ids passed in.
        List<CachedMessageSearchResult> remainingResults = ConversationSearchViewModel.Results
            .Where(result => !result.MessageRepositoryId.HasValue || !changedMessageRepositoryIds.Contains((uint)result.MessageRepositoryId.Value))
            .ToList();

        List<CachedMessageSearchResult> refreshedResults;

        try {
            // Only the changed ids are queried. A failure is logged and leaves the current list
            // untouched.
            refreshedResults = await Task.Run(() => _searchRepository.SearchConversationMessages(registeredDeviceId, conversationRepositoryId, query, messageRepositoryIds).ToList());
        }
        catch (Exception ex) {
            Log.E(Tag, "RefreshConversationSearchForMessages failed.", ex);
            return;
        }

        if (searchVersion != Volatile.Read(ref _conversationSearchVersion)) {
            return;
        }

        List<CachedMessageSearchResult> results = remainingResults
            .Concat(refreshedResults)
            .ToList();
        // After merging, duplicates are removed keeping the first occurrence, so a kept row wins
        // over a refreshed row with the same key. The list is then ordered newest first, with ties
        // broken by ResultType descending.
        results = RemoveDuplicateResults(results, r => r.ConversationRepositoryId, r => r.MessageRepositoryId)
            .OrderByDescending(r => r.Date)
            .ThenByDescending(r => r.ResultType)
            .ToList();

        // A pinned message takes precedence over the current result when choosing which result to
        // keep selected.
        long? preferredMessageRepositoryId = ConversationSearchViewModel.PinnedMessageRepositoryId
            ?? ConversationSearchViewModel.CurrentResult?.MessageRepositoryId;

        // Merging can grow the list past the limit; e.g. 500 kept plus 3 refreshed gives 503,
        // trimmed to 500 with more results flagged. A search that already had more results keeps
        // the flag, since the refresh re-queried only the changed messages.
        bool hasMoreResults = ConversationSearchViewModel.HasMoreResults || results.Count > ConversationSearchLimit;

        if (hasMoreResults) {
            results = results.Take(ConversationSearchLimit).ToList();
        }

        ConversationSearchViewModel.SetResults(results, preferredMessageRepositoryId, hasMoreResults: hasMoreResults);
    }

    /// <summary>
    /// Discards the task; exceptions inside the fetch are caught by the async method.
    /// </summary>
    public void LoadMoreGlobalSearch(uint registeredDeviceId, string query) {
        _ = LoadMoreGlobalSearchAsync(registeredDeviceId, query);
    }

    public async Task LoadMoreGlobalSearchAsync(uint registeredDeviceId, string query) {
        // A load-more still running holds IsSearching, so a second one does not fetch the same
        // offset again.
        if (string.IsNullOrWhiteSpace(query) || !GlobalSearchViewModel.HasMoreResults || GlobalSearchViewModel.IsSearching) {
            return;
        }

        Log.D(Tag, () => $"LoadMoreGlobalSearch: offset={_globalSearchOffset}, query={query}");

        // The version is read rather than incremented, so a load-more does not invalidate the
        // search it extends.
        int searchVersion = Volatile.Read(ref _globalSearchVersion);
        GlobalSearchViewModel.IsSearching = true;

        try {
            SearchResultsPage<CachedMessageSearchResultViewModel> page = await Task.Run(() => SearchGlobalResults(registeredDeviceId, query, _globalSearchOffset));

            if (searchVersion != Volatile.Read(ref _globalSearchVersion)) {
                return;
            }

            _globalSearchOffset += GlobalSearchLimit;

            // New rows are appended to the existing collection one by one, so items already shown
            // stay in place.
            ObservableCollection<CachedMessageSearchResultViewModel> items = GlobalSearchViewModel.Items;

            foreach (CachedMessageSearchResultViewModel result in page.Results) {
                items.Add(result);
            }

            GlobalSearchViewModel.HasMoreResults = page.HasMoreResults;
        }
        catch (Exception ex) {
            // On failure the items and HasMoreResults stay as they were, which lets a later
            // load-more retry the same offset.
            Log.E(Tag, "LoadMoreGlobalSearch failed.", ex);
        }
        finally {
            if (searchVersion == Volatile.Read(ref _globalSearchVersion)) {
                GlobalSearchViewModel.IsSearching = false;
            }
        }
    }

    /// <summary>
    /// Invalidation comes first, so anything still in flight is dropped. IsSearching is then set to
    /// false directly.
    /// </summary>
    public void ClearGlobalSearch() {
        InvalidateGlobalSearch();
        _globalSearchOffset = 0;
        GlobalSearchViewModel.SearchQuery = null;
        GlobalSearchViewModel.HasNoResults = false;
        GlobalSearchViewModel.HasMoreResults = false;
        GlobalSearchViewModel.Items.ClearOnUiThread();
        GlobalSearchViewModel.SelectedItem = null;
        GlobalSearchViewModel.IsSearching = false;
    }

    public void ClearConversationSearch() {
        InvalidateConversationSearch();
        ConversationSearchViewModel.Clear();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Runs on the thread pool. It wraps each repository row in a view model built with the query,
    /// collapses the rows and trims them to the page limit.
    /// </summary>
    private SearchResultsPage<CachedMessageSearchResultViewModel> SearchGlobalResults(uint registeredDeviceId, string query, int offset = 0) {
        SearchResultsPage<CachedMessageSearchResult> dataPage = _searchRepository.SearchAllCachedPage(
            registeredDeviceId, query, GlobalSearchLimit, offset);

        List<CachedMessageSearchResultViewModel> results = OrderAndCollapseGlobalResults(
            dataPage.Results.Select(r => new CachedMessageSearchResultViewModel(r, query)).ToList()
        );

        bool hasMoreResults = dataPage.HasMoreResults;

        // If more rows than the limit remain, the list is cut to 50 and more results are flagged.
        if (results.Count > GlobalSearchLimit) {
            hasMoreResults = true;
            results = results.Take(GlobalSearchLimit).ToList();
        }

        return new SearchResultsPage<CachedMessageSearchResultViewModel> { Results = results, HasMoreResults = hasMoreResults };
    }

    /// <summary>
    /// Fetches up to 500 rows, removes duplicates and orders them newest first. If more than the
    /// limit remain, the list is cut to it and more results are flagged.
    /// </summary>
    private SearchResultsPage<CachedMessageSearchResult> SearchConversationResults(uint registeredDeviceId, uint conversationRepositoryId, string query) {
        SearchResultsPage<CachedMessageSearchResult> page = _searchRepository.SearchConversationPage(registeredDeviceId, conversationRepositoryId, query, ConversationSearchLimit, 0);

        List<CachedMessageSearchResult> results = RemoveDuplicateResults(page.Results.ToList(), r => r.ConversationRepositoryId, r => r.MessageRepositoryId)
            .OrderByDescending(r => r.Date)
            .ThenByDescending(r => r.ResultType)
            .ToList();

        bool hasMoreResults = page.HasMoreResults;

        if (results.Count > ConversationSearchLimit) {
            hasMoreResults = true;
            results = results.Take(ConversationSearchLimit).ToList();
        }

        return new SearchResultsPage<CachedMessageSearchResult> { Results = results, HasMoreResults = hasMoreResults };
    }

    /// <summary>
    /// Removes duplicates keyed on (conversation id, message id), keeping the first occurrence and
    /// the input order. A null message id still forms a key, so only one conversation-level row per
    /// conversation survives. For example, (3,null),(3,8),(3,null) becomes (3,null),(3,8).
    /// </summary>
    private static List<T> RemoveDuplicateResults<T>(IReadOnlyCollection<T> results, Func<T, uint> conversationIdSelector, Func<T, long?> messageIdSelector) {
        List<T> uniqueResults = new List<T>(results.Count);

        HashSet<(uint ConversationRepositoryId, long? MessageRepositoryId)> uniqueIds = new HashSet<(uint, long?)>();

        foreach (var result in results) {
            var id = (conversationIdSelector(result), messageIdSelector(result));

            if (uniqueIds.Add(id)) {
                uniqueResults.Add(result);
            }
        }

        return uniqueResults;
    }

    /// <summary>
    /// Per conversation, keeps only the rows that point at a message when there are any,
    /// otherwise keeps the conversation's rows as they are; newest first.
    /// </summary>
    private static List<CachedMessageSearchResultViewModel> OrderAndCollapseGlobalResults(IReadOnlyCollection<CachedMessageSearchResultViewModel> results) {
        // For example, conversation 7 with rows (7,null),(7,12),(7,15) keeps only the rows for 12
        // and 15, while conversation 9 with only (9,null) keeps that row.
        return RemoveDuplicateResults(results, r => r.ConversationRepositoryId, r => r.MessageRepositoryId)
            .GroupBy(r => r.ConversationRepositoryId)
            .SelectMany(group => {
                List<CachedMessageSearchResultViewModel> messageResults = group
                    .Where(r => r.MessageRepositoryId.HasValue)
                    .ToList();

                return messageResults.Count > 0 ? messageResults : group.ToList();
            })
            .OrderByDescending(r => r.Date)
            .ThenByDescending(r => r.ResultType)
            .ToList();
    }

    #endregion
}
