using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using BelbeVo.Components.Data.Contacts;
using BelbeVo.Components.Wpf;
using BelbeVo.Extensions;
using BelbeVo.UI.Controls;

namespace BelbeVo.UI.Windows.SendNewMessage.ViewModel
{
    /// <summary>
    /// Results of a phone search shown in the new-message window: the items in arrival order, the
    /// same items sorted by the comparer given, and the state of the search.
    /// </summary>
    public abstract class SearchItemsViewModelProvider<TItem> : ViewModelBase
    {
        private readonly IComparer _itemsComparer;
        private SearchServiceState _remoteSearchServiceState;

        protected SearchItemsViewModelProvider(IComparer itemsComparer)
        {
            _itemsComparer = itemsComparer;
        }

        public ObservableCollection<TItem> Items { get; } = new ObservableCollection<TItem>();

        public ICollectionView SortedItems
        {
            get
            {
                var view = CollectionViewSource.GetDefaultView(Items) as ListCollectionView;
                if (view != null && view.CustomSort == null)
                {
                    view.CustomSort = _itemsComparer;
                }
                return view;
            }
        }

        public SearchServiceState RemoteSearchServiceState
        {
            get => _remoteSearchServiceState;
            set
            {
                if (value == _remoteSearchServiceState) return;
                _remoteSearchServiceState = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Phone contacts found by a search, one recipient per phone number of a contact.
    /// </summary>
    public class ContactItemsViewModelProvider : SearchItemsViewModelProvider<RecipientViewModel>
    {
        public ContactItemsViewModelProvider(IComparer itemsComparer) : base(itemsComparer)
        {
        }

        public void AddContact(ContactData contactData)
        {
            foreach (var contactItem in contactData.ContactItems)
            {
                Items.AddOnUiThread(new RecipientViewModel
                {
                    DisplayName = contactData.DisplayName,
                    Address = contactItem.GetItemAddress,
                    AddressType = contactItem.GetItemAddressType
                });
            }
        }
    }

    /// <summary>
    /// Phone contact groups found by a search.
    /// </summary>
    public class ContactGroupItemsViewModelProvider : SearchItemsViewModelProvider<ContactGroupData>
    {
        public ContactGroupItemsViewModelProvider(IComparer itemsComparer) : base(itemsComparer)
        {
        }

        public void AddContactGroup(ContactGroupData contactGroupData)
        {
            Items.AddOnUiThread(contactGroupData);
        }
    }
}
