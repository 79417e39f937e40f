/*
 * Gathers remote conversation search results into one list that stays in order as batches arrive.
 * It also turns the remote search service state into status text and manages single selection.
 * AddResultBatch turns each snippet of a conversation into its own view model and places it by
 * binary search. ClearResults empties the list and selection and resets the state to
 * NoSearchStarted. Both methods do their work synchronously through the application dispatcher, so
 * the collection is changed on the UI thread. HasResults is computed, so the code that changes the
 * list must raise its notification by hand.
 */
using BelbeVo.Components.Data.Search;
using BelbeVo.Components.Wpf;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;

namespace BelbeVo.UI.Controls.Messaging.Search.ViewModel
{
    public class RemoteConversationSearchResultsViewModel : ViewModelBase
    {
        /// <summary>
        /// The instance is never replaced, so views bound to Items keep seeing the same collection
        /// across searches.
        /// </summary>
        private readonly ObservableCollection<RemoteConversationSearchResultViewModel> _items = new();

        private string _searchQuery = null;
        private SearchServiceState _remoteSearchServiceState;
        private RemoteConversationSearchResultViewModel _selectedItem;

        public ObservableCollection<RemoteConversationSearchResultViewModel> Items => _items;

        public string SearchQuery
        {
            get => _searchQuery;
            set
            {
                if (_searchQuery == value)
                    return;

                _searchQuery = value;
                OnPropertyChanged();
            }
        }

        public SearchServiceState RemoteSearchServiceState
        {
            get => _remoteSearchServiceState;
            set
            {
                if (_remoteSearchServiceState == value)
                    return;

                _remoteSearchServiceState = value;
                OnPropertyChanged();
                // The status text is derived from the state, so it needs its own notification
                // whenever the state changes.
                OnPropertyChanged(nameof(RemoteSearchStatusText));
            }
        }

        /// <summary>
        /// Waiting and receiving both read as "working"; any other state, including
        /// NoSearchStarted, gives the plain label.
        /// </summary>
        public string RemoteSearchStatusText =>
            _remoteSearchServiceState switch
            {
                SearchServiceState.WaitingForResults
                or SearchServiceState.ReceivingResults => "Remote search (working...)",

                SearchServiceState.ShowingResults => "Remote search (completed)",
                SearchServiceState.PartialResults => "Remote search (completed, partial)",
                SearchServiceState.NoResults => "Remote search (no results)",

                _ => "Remote search"
            };

        public bool HasResults => _items.Count > 0;

        public RemoteConversationSearchResultViewModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (_selectedItem == value)
                    return;

                if (_selectedItem != null)
                    _selectedItem.IsSelected = false;

                _selectedItem = value;

                if (_selectedItem != null)
                    _selectedItem.IsSelected = true;

                OnPropertyChanged();
            }
        }

        public void AddResultBatch(
            RemoteConversationSearchConversation conversation,
            string query)
        {
            // With no current Application, the batch is dropped and nothing is added.
            var dispatcher = Application.Current?.Dispatcher;

            if (dispatcher == null)
                return;

            // Invoke blocks the caller until every insert of this batch is done on the UI thread.
            dispatcher.Invoke(() =>
            {
                foreach (var result in conversation.Snippets)
                {
                    // The conversation-level fields are copied into each result, so every row
                    // carries its own name, address and date.
                    var viewModel =
                        new RemoteConversationSearchResultViewModel(
                            new RemoteConversationSearchResult()
                            {
                                AndroidConversationId = conversation.AndroidConversationId,
                                ConversationDisplayName = conversation.DisplayName,
                                ConversationAddressText = conversation.Address,
                                ConversationDate = conversation.ConversationDate,

                                ResultIndex = result.ResultIndex,
                                ResultType = result.ResultType,
                                MessageType = result.MessageType,
                                AndroidMessageId = result.AndroidMessageId,
                                MessageDate = result.MessageDate,
                                SortTimestamp = result.SortTimestamp,

                                MatchedField = result.MatchedField,
                                Snippet = result.Snippet
                            },
                            query);

                    InsertSorted(viewModel);
                }

                // Raised once per batch rather than once per inserted item.
                OnPropertyChanged(nameof(HasResults));
            });
        }

        public void ClearResults()
        {
            // With no current Application, nothing is cleared and the state stays as it was.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                if (_selectedItem != null)
                    _selectedItem.IsSelected = false;

                _items.Clear();
                // The field is set directly, skipping the setter's unmark step, because the flag
                // was already cleared above; SelectedItem is then notified by hand.
                _selectedItem = null;
                // Going through the property also refreshes RemoteSearchStatusText.
                this.RemoteSearchServiceState = SearchServiceState.NoSearchStarted;
                OnPropertyChanged(nameof(SelectedItem));
                OnPropertyChanged(nameof(HasResults));
            });
        }

        /// <summary>
        /// Binary search for the insert position. The keys in order are: newest SortTimestamp
        /// first, then ResultType ascending, then AndroidMessageId descending, then MatchedField by
        /// ordinal comparison, then ResultIndex ascending.
        /// </summary>
        private void InsertSorted(RemoteConversationSearchResultViewModel item)
        {
            var low = 0;
            var high = _items.Count;

            while (low < high)
            {
                var mid = (low + high) / 2;
                var existing = _items[mid];

                // Negating the comparison makes larger, newer timestamps sort first.
                var comparison =
                    -existing.SortTimestamp.CompareTo(item.SortTimestamp);

                if (comparison == 0)
                    comparison = existing.ResultType.CompareTo(item.ResultType);

                if (comparison == 0)
                    comparison = -existing.AndroidMessageId.CompareTo(item.AndroidMessageId);

                if (comparison == 0)
                    comparison = String.Compare(
                        existing.MatchedField,
                        item.MatchedField,
                        StringComparison.Ordinal);

                if (comparison == 0)
                    comparison = existing.ResultIndex.CompareTo(item.ResultIndex);

                // Ties move right, so an item equal on all keys goes after the ones already there.
                // Example: the timestamps are [300,200,100] and a new 200 equals the existing 200
                // on all keys. At mid=1 the equal item gives low=2. At mid=2,
                // -(100.CompareTo(200)) is 1, so high=2. The item is inserted at 2.
                if (comparison <= 0)
                    low = mid + 1;
                else
                    high = mid;
            }

            _items.Insert(low, item);
        }
    }
}
