/*
 * Holds the data of one row in the conversation list. The data constructor stores the repository
 * id and calls Update, which copies the conversation's id, addresses, preview, date and unread
 * state; it then derives the initials and the badge colour from the display name. Update can run
 * again with fresh data, and only Addresses, the preview, the date and the unread flag change
 * then. Initials are made only for a conversation with exactly one address, while the colour is
 * derived from the whole display name.
 */
using System;
using System.Linq;
using BelbeVo.Components.Data.Messaging;
using BelbeVo.Components.Util;

namespace BelbeVo.UI.Controls.Conversations.ViewModel
{
    /// <summary>
    /// One row of the conversation list. The data constructor and Update fill it from a stored or
    /// received conversation; the initials and their colour come from the conversation's name.
    /// </summary>
    public class ConversationListItemViewModel : SelectableListItemViewModel<ConversationListItemViewModel>
    {
        /// <summary>
        /// Set only through Addresses, so every change raises a notification for DisplayName as
        /// well.
        /// </summary>
        private RecipientAddress[] _addresses;
        private string _lastMessagePreview;
        private DateTime _lastMessageDateTime;
        private bool _isUnread;

        public ConversationListItemViewModel()
        {
        }

        public ConversationListItemViewModel(ConversationData conversationData, uint repositoryConversationId)
        {
            RepositoryConversationId = repositoryConversationId;
            // Update has to run first, because DisplayName is read from the _addresses field that
            // Update fills.
            Update(conversationData);
            string name = DisplayName;
            // A group conversation passes null, so its initials are not built from a joined list
            // of names.
            ContactInitials = RecipientsHelpers.GenerateInitialsFromDisplayName(Addresses.Length == 1 ? name : null);
            ContactInitialsRgb = RecipientsHelpers.GenerateBadgeColorHexString(name);
        }

        /// <summary>
        /// Takes the changing values of the conversation; the initials colour stays as it was.
        /// </summary>
        public void Update(ConversationData conversationData)
        {
            AndroidConversationId = conversationData.Id;
            // A null address list becomes an empty array, so Addresses.Length in the constructor
            // and DisplayName do not fail on it.
            Addresses = (conversationData.Addresses ?? Array.Empty<CanonicalAddressData>())
                .Select(x => x.ConversationAddress).ToArray();
            LastMessagePreview = conversationData.LastMessagePreview;
            LastMessageDateTime = conversationData.Date;
            // The stored Read flag is inverted; a conversation with Read false shows as unread.
            IsUnread = !conversationData.Read;
        }

        public uint RepositoryConversationId { get; set; }

        public long? AndroidConversationId { get; set; }

        public string ContactInitials { get; set; }

        public string ContactInitialsRgb { get; set; }

        public RecipientAddress[] Addresses
        {
            get => _addresses;
            // This setter does no equality check, so each Update raises both notifications even
            // when the addresses are the same.
            set
            {
                _addresses = value;
                OnPropertyChanged();
                // DisplayName has no backing field, so the view learns of its change only through
                // this notification.
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// Null until addresses are set, for example after the parameterless constructor.
        /// </summary>
        public string DisplayName => _addresses?.AsDisplayNameOrAddress();

        public string LastMessagePreview
        {
            get => _lastMessagePreview;
            set
            {
                // Assigning the same value raises no notification; the same rule holds for the
                // date and unread setters.
                if (value == _lastMessagePreview) return;
                _lastMessagePreview = value;
                OnPropertyChanged();
            }
        }

        public DateTime LastMessageDateTime
        {
            get => _lastMessageDateTime;
            set
            {
                if (value == _lastMessageDateTime) return;
                _lastMessageDateTime = value;
                OnPropertyChanged();
            }
        }

        public bool IsUnread
        {
            get => _isUnread;
            set
            {
                if (value == _isUnread) return;
                _isUnread = value;
                OnPropertyChanged();
            }
        }
    }
}
