/*
 * Holds the state of an in-conversation search: the query text, the latest result list, a 1-based
 * position in it and a pinned message repository id. SetResults is called with each new result
 * list; it recomputes the count and position, may update the pin, and raises ResultsSet. MoveNext
 * and MovePrevious wrap around the list. ResultCountText and CurrentResult are derived, so the
 * setters they depend on raise notifications for them.
 */
using System;
using System.Collections.Generic;
using BelbeVo.Components.Data.Search;
using BelbeVo.Components.Wpf;

namespace BelbeVo.UI.Controls.Messaging.Search.ViewModel;

public class ConversationSearchViewModel : ViewModelBase
{
    private string _searchText;
    private IReadOnlyList<CachedMessageSearchResult> _results = Array.Empty<CachedMessageSearchResult>();
    private bool _isSearchActive;
    private bool _hasMoreResults;
    private int _totalResultCount;
    private int _currentResultIndex;
    /// <summary>
    /// Repository id of the selected result; cleared when the query text changes and by Clear.
    /// </summary>
    private long? _pinnedMessageRepositoryId;

    public event Action<long?> ResultsSet;

    public string SearchText
    {
        get => _searchText;
        set
        {
            if (_searchText == value)
                return;
            _searchText = value;
            // With the pin cleared, the next SetResults pins whichever result becomes current.
            _pinnedMessageRepositoryId = null;
            OnPropertyChanged(nameof(SearchText));
        }
    }

    public bool IsSearchActive
    {
        get => _isSearchActive;
        set
        {
            if (_isSearchActive == value)
                return;
            _isSearchActive = value;
            OnPropertyChanged(nameof(IsSearchActive));
            OnPropertyChanged(nameof(ResultCountText));
        }
    }

    public bool HasMoreResults
    {
        get => _hasMoreResults;
        set
        {
            if (_hasMoreResults == value)
                return;
            _hasMoreResults = value;
            OnPropertyChanged(nameof(HasMoreResults));
            OnPropertyChanged(nameof(ResultCountText));
        }
    }

    public int TotalResultCount
    {
        get => _totalResultCount;
        set
        {
            if (_totalResultCount == value)
                return;
            _totalResultCount = value;
            OnPropertyChanged(nameof(TotalResultCount));
            OnPropertyChanged(nameof(ResultCountText));
        }
    }

    public int CurrentResultIndex
    {
        get => _currentResultIndex;
        set
        {
            if (_currentResultIndex == value)
                return;
            _currentResultIndex = value;
            OnPropertyChanged(nameof(CurrentResultIndex));
            OnPropertyChanged(nameof(ResultCountText));
            OnPropertyChanged(nameof(CurrentResult));
        }
    }

    public long? PinnedMessageRepositoryId => _pinnedMessageRepositoryId;

    /// <summary>
    /// With position 3, 20 results and more available this reads "3 / 20+"; it is empty while the
    /// search is inactive.
    /// </summary>
    public string ResultCountText => IsSearchActive
        ? $"{CurrentResultIndex} / {TotalResultCount}{(HasMoreResults ? "+" : string.Empty)}"
        : string.Empty;

    public IReadOnlyList<CachedMessageSearchResult> Results
    {
        get => _results;
        // Assigning through the setter calls SetResults with defaults, resetting the position and
        // HasMoreResults as well.
        private set => SetResults(value);
    }

    public void SetResults(IReadOnlyList<CachedMessageSearchResult> results, long? preferredMessageRepositoryId = null, bool hasMoreResults = false)
    {
        // A null list is treated as empty, so the count and position become 0.
        _results = results ?? Array.Empty<CachedMessageSearchResult>();
        HasMoreResults = hasMoreResults;
        TotalResultCount = _results.Count;

        var index = -1;
        if (preferredMessageRepositoryId.HasValue)
        {
            for (var i = 0; i < _results.Count; i++)
            {
                if (_results[i].MessageRepositoryId == preferredMessageRepositoryId.Value)
                {
                    index = i;
                    break;
                }
            }
        }

        // The position is 1-based: a preferred match at slot 4 gives 5; with no match it is 1, or
        // 0 for an empty list.
        CurrentResultIndex = index >= 0
            ? index + 1
            : _results.Count > 0 ? 1 : 0;

        // The pin moves to the now-current result unless a pin already exists and the preferred id
        // was found, in which case the earlier pin stays.
        if (!_pinnedMessageRepositoryId.HasValue || index < 0)
            _pinnedMessageRepositoryId = CurrentResult?.MessageRepositoryId;
        IsSearchActive = !string.IsNullOrWhiteSpace(SearchText);
        // Raised explicitly because _results was assigned directly, and CurrentResultIndex may be
        // unchanged while the list behind it has changed.
        OnPropertyChanged(nameof(Results));
        OnPropertyChanged(nameof(CurrentResult));
        // Handlers receive the 0-based slot of the preferred match, or -1 when there was none or
        // no preference was given.
        ResultsSet?.Invoke(index);
    }

    public void SelectResultIndex(int index)
    {
        // The index is not range-checked; a value outside 1..count makes CurrentResult null, and
        // so the pin becomes null.
        CurrentResultIndex = index;
        _pinnedMessageRepositoryId = CurrentResult?.MessageRepositoryId;
    }

    /// <summary>
    /// Maps the 1-based position to a list slot; 0 and any out-of-range position yield null.
    /// </summary>
    public CachedMessageSearchResult CurrentResult => CurrentResultIndex >= 1 && CurrentResultIndex <= Results.Count
        ? Results[CurrentResultIndex - 1]
        : null;

    public void MoveNext()
    {
        if (TotalResultCount == 0)
            return;
        // Wraps past the end: with 3 results, position 3 moves to 1.
        SelectResultIndex(CurrentResultIndex >= TotalResultCount ? 1 : CurrentResultIndex + 1);
    }

    public void MovePrevious()
    {
        if (TotalResultCount == 0)
            return;
        // Wraps before the start: with 3 results, position 1 (or 0) moves to 3.
        SelectResultIndex(CurrentResultIndex <= 1 ? TotalResultCount : CurrentResultIndex - 1);
    }

    public void Clear()
    {
        // Clearing the text first makes the SetResults below mark the search inactive; the
        // explicit unpin also covers text that was already empty, where the setter returns early.
        SearchText = string.Empty;
        _pinnedMessageRepositoryId = null;
        SetResults(Array.Empty<CachedMessageSearchResult>());
    }
}
