/*
 * Base view model for a list of selectable items shown in a sorted view. Items holds the
 * collection, and SortedItems applies the comparer given to the constructor to that collection's
 * default WPF view. ItemClickCommand turns a clicked control into the selected item. The
 * SelectedItem setter clears IsSelected and IsFocused on the item it replaces and sets both on the
 * new one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using BelbeVo.Components.Wpf;
using BelbeVo.Components.Wpf.Commands;

namespace BelbeVo.UI.Controls
{
    public abstract class SelectableSortedListViewModel<TItem> : ViewModelBase where TItem : SelectableListItemViewModel<TItem>
    {
        private readonly IComparer _itemsComparer;

        protected ObservableCollection<TItem> ItemsObservableCollection;
        /// <summary>
        /// Subclasses add names of extra properties here; each is announced whenever Items is
        /// replaced.
        /// </summary>
        protected ICollection<string> ItemsPropertyChangedCustomNotifyPropertyList = new List<string>();

        private TItem _selectedItem;

        protected SelectableSortedListViewModel(IComparer itemsComparer) : base()
        {
            _itemsComparer = itemsComparer;
        }

        /// <summary>
        /// A new command object is built on each read of this property.
        /// </summary>
        public ICommand ItemClickCommand => new RelayParameterizedCommand(OnItemClick);

        public TItem SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                // Choosing the current item again is ignored; assigning null while nothing is
                // selected still passes through and raises one notification.
                if (_selectedItem != null && _selectedItem.Equals(value))
                {
                    return;
                }

                if (_selectedItem != null)
                {
                    _selectedItem.IsFocused = false;
                    _selectedItem.IsSelected = false;
                    // Raised while the field still holds the old item, so replacing one item with
                    // another produces two notifications.
                    OnPropertyChanged("SelectedItem");
                }

                _selectedItem = value;

                if (_selectedItem == null)
                {
                    OnPropertyChanged("SelectedItem");
                    return;
                }

                _selectedItem.IsFocused = true;
                _selectedItem.IsSelected = true;

                OnPropertyChanged("SelectedItem");
            }
        }

        public void NotifyItemsChanged()
        {
            OnPropertyChanged("Items");
            OnPropertyChanged("SortedItems");
        }

        public ObservableCollection<TItem> Items
        {
            get { return ItemsObservableCollection; }
            set
            {
                if (ItemsObservableCollection == value) return;
                ItemsObservableCollection = value;
                OnPropertyChanged("Items");
                OnPropertyChanged("SortedItems");

                // Custom names are announced only here; NotifyItemsChanged raises just Items and
                // SortedItems.
                foreach (var notifyProperty in ItemsPropertyChangedCustomNotifyPropertyList)
                {
                    OnPropertyChanged(notifyProperty);
                }
            }
        }

        public ICollectionView SortedItems
        {
            get
            {
                var view = CollectionViewSource.GetDefaultView(Items) as ListCollectionView;
                if (view != null)
                {
                    // The default view is shared by everything bound to the same collection, and
                    // its sort is reapplied on each read.
                    view.CustomSort = _itemsComparer;
                }
                return view;
            }
        }

        private void OnItemClick(object sourceControl)
        {
            // A source that is not a UserControl with a TItem DataContext yields null, which
            // clears the selection.
            var viewModel = (sourceControl as UserControl)?.DataContext as TItem;
            if (viewModel == SelectedItem) return;
            SelectedItem = viewModel;
        }
    }
}
