/*
 * Keeps contact rows sorted by a ContactListItemByDisplayNameComparer, with selection support from
 * the base class. It adds a RemoteSearchServiceState value that raises PropertyChanged only when
 * it changes.
 */
using BelbeVo.Components.Data.Collections;

namespace BelbeVo.UI.Controls.Contacts.ViewModel
{
    public class ContactListViewModel : SelectableSortedListViewModel<ContactListItemViewModel>
    {
        private SearchServiceState _remoteSearchServiceState;

        public ContactListViewModel()
            : base(new ContactListItemByDisplayNameComparer())
        {
            ItemsPropertyChangedCustomNotifyPropertyList.Add(nameof(RemoteSearchServiceState));
        }

        public SearchServiceState RemoteSearchServiceState
        {
            get { return _remoteSearchServiceState; }
            set
            {
                // Assigning the same state again returns early, so no change notice is sent.
                if (value == _remoteSearchServiceState) return;
                _remoteSearchServiceState = value;
                OnPropertyChanged(nameof(RemoteSearchServiceState));
            }
        }
    }
}
