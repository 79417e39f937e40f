/*
 * Holds the bindable state of a list of cached message search results: the result collection, the
 * query, the selected item, and flags for whether a search is running, found nothing, or has more
 * results. Every setter returns early when the value is unchanged, so change notifications fire
 * only on real changes. Nothing in the class sets the flags itself, so callers must drive them.
 * Changing the selection also keeps each item's IsSelected flag in step with SelectedItem.
 */
using BelbeVo.Components.Wpf;
using System.Collections.ObjectModel;

namespace BelbeVo.UI.Controls.Messaging.Search.ViewModel
{
    public class CachedMessageSearchResultsViewModel : ViewModelBase
    {
        private ObservableCollection<CachedMessageSearchResultViewModel> _items = new ObservableCollection<CachedMessageSearchResultViewModel>();
        private bool _isSearching;
        private bool _hasNoResults;
        private bool _hasMoreResults;
        private string _searchQuery;
        private CachedMessageSearchResultViewModel _selectedItem;

        public ObservableCollection<CachedMessageSearchResultViewModel> Items
        {
            get => _items;
            set
            {
                // The check compares references, so only assigning a different collection raises a
                // notification for Items; adding to or removing from the current collection raises
                // only that collection's own events.
                if (_items == value) return;
                _items = value;
                OnPropertyChanged();
            }
        }

        public bool IsSearching
        {
            get => _isSearching;
            set
            {
                if (_isSearching == value) return;
                _isSearching = value;
                OnPropertyChanged();
            }
        }

        public bool HasNoResults
        {
            get => _hasNoResults;
            set
            {
                if (_hasNoResults == value) return;
                _hasNoResults = value;
                OnPropertyChanged();
            }
        }

        public bool HasMoreResults
        {
            get => _hasMoreResults;
            set
            {
                if (_hasMoreResults == value) return;
                _hasMoreResults = value;
                OnPropertyChanged();
            }
        }

        public string SearchQuery
        {
            get => _searchQuery;
            set
            {
                if (_searchQuery == value) return;
                _searchQuery = value;
                OnPropertyChanged();
            }
        }

        public CachedMessageSearchResultViewModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (_selectedItem == value) return;
                // The old item is unmarked before the switch, so at most one item set through here
                // carries IsSelected; assigning null just clears the current mark.
                if (_selectedItem != null) _selectedItem.IsSelected = false;
                _selectedItem = value;
                if (_selectedItem != null) _selectedItem.IsSelected = true;
                OnPropertyChanged();
            }
        }
    }
}
