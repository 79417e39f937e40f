using System;
using System.Collections.ObjectModel;
using BelbeVo.Components.Data.Messaging;
using BelbeVo.Components.Wpf;

namespace BelbeVo.UI.Controls.Conversations.ViewModel
{
    /// <summary>
    /// One message of the open conversation. An SMS has a single text part; an MMS has one part
    /// per text, image or attachment it carries.
    /// </summary>
    public class ConversationMessageItemViewModel : ViewModelBase
    {
        private DateTime _messageDateTime;
        private long? _androidMessageId;
        private OutgoingMessageStatus _status;
        private bool _isRead;

        public uint? RepositoryId { get; set; }

        public long? AndroidMessageId
        {
            get => _androidMessageId;
            set
            {
                if (value == _androidMessageId) return;
                _androidMessageId = value;
                OnPropertyChanged();
            }
        }

        public MessageType MessageType { get; set; }

        public MessageDirection Direction { get; set; }

        public bool IsSent => Direction == MessageDirection.Sent;

        public OutgoingMessageStatus Status
        {
            get => _status;
            set
            {
                if (value == _status) return;
                _status = value;
                OnPropertyChanged();
            }
        }

        public DateTime MessageDateTime
        {
            get => _messageDateTime;
            set
            {
                if (value == _messageDateTime) return;
                _messageDateTime = value;
                OnPropertyChanged();
            }
        }

        public bool IsRead
        {
            get => _isRead;
            set
            {
                if (value == _isRead) return;
                _isRead = value;
                OnPropertyChanged();
            }
        }

        public string BadgeText { get; set; }

        public string BadgeBackgroundRgb { get; set; }

        public string BadgeForegroundRgb { get; set; }

        public string SpeechBubbleBackgroundRgb { get; set; }

        public string SpeechBubbleForegroundRgb { get; set; }

        public string HyperlinkForegroundRgb { get; set; }

        public ObservableCollection<ConversationMessageItemBaseViewModel> MmsParts { get; set; } =
            new ObservableCollection<ConversationMessageItemBaseViewModel>();
    }
}
