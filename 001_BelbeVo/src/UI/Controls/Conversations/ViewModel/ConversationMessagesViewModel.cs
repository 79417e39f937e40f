using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using BelbeVo.Components.Data.Collections;
using BelbeVo.Components.Data.Messaging;
using BelbeVo.Components.Util;
using BelbeVo.Components.Wpf;

namespace BelbeVo.UI.Controls.Conversations.ViewModel
{
    /// <summary>
    /// The open conversation: who it is with, its ids and its loaded messages, oldest first in
    /// SortedItems. AndroidConversationId -1 is a conversation started here that the phone has not
    /// given an id yet; null is no conversation.
    /// </summary>
    public class ConversationMessagesViewModel : ViewModelBase
    {
        private long? _androidConversationId;
        private uint? _repositoryConversationId;
        private RecipientAddress[] _addresses;
        private string _conversationColorRgb;
        private uint? _targetMessageRepositoryId;
        private ScrollViewerOnScrollBehaviour _scrollBehaviour;

        public long? AndroidConversationId
        {
            get => _androidConversationId;
            set
            {
                if (value == _androidConversationId) return;
                _androidConversationId = value;
                OnPropertyChanged();
            }
        }

        public uint? RepositoryConversationId
        {
            get => _repositoryConversationId;
            set
            {
                if (value == _repositoryConversationId) return;
                _repositoryConversationId = value;
                OnPropertyChanged();
            }
        }

        public RecipientAddress[] Addresses
        {
            get => _addresses;
            set
            {
                _addresses = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DisplayName));
                OnPropertyChanged(nameof(ContactInitials));
                OnPropertyChanged(nameof(HasValidRecipientPhoneNumber));
            }
        }

        public string DisplayName => _addresses?.AsDisplayNameOrAddress();

        public string ContactInitials =>
            _addresses?.Length == 1 ? RecipientsHelpers.GenerateInitialsFromDisplayName(DisplayName) : null;

        /// <summary>
        /// True when every recipient is a possible phone number, so a reply can be sent.
        /// </summary>
        public bool HasValidRecipientPhoneNumber =>
            _addresses != null && _addresses.Length > 0 &&
            _addresses.All(x => PhoneNumberHelpers.IsPossibleMobileNumber(x.Address));

        public string ConversationColorRgb
        {
            get => _conversationColorRgb;
            set
            {
                if (value == _conversationColorRgb) return;
                _conversationColorRgb = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The message the view scrolls to after opening, e.g. a search hit; null scrolls to the end.
        /// </summary>
        public uint? TargetMessageRepositoryId
        {
            get => _targetMessageRepositoryId;
            set
            {
                if (value == _targetMessageRepositoryId) return;
                _targetMessageRepositoryId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// How the view scrolls when items change: to the bottom for a new last message.
        /// </summary>
        public ScrollViewerOnScrollBehaviour ScrollBehaviour
        {
            get => _scrollBehaviour;
            set
            {
                if (value == _scrollBehaviour) return;
                _scrollBehaviour = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<ConversationMessageItemViewModel> Items { get; } =
            new ObservableCollection<ConversationMessageItemViewModel>();

        public ICollectionView SortedItems
        {
            get
            {
                var view = CollectionViewSource.GetDefaultView(Items) as ListCollectionView;
                if (view != null && view.CustomSort == null)
                {
                    view.CustomSort = new ConversationMessageItemByDateAscComparer();
                }
                return view;
            }
        }
    }
}
