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
        public uint? RepositoryId { get; set; }

        public long? AndroidMessageId { get; set; }

        public MessageDirection Direction { get; set; }

        public bool IsSent => Direction == MessageDirection.Sent;

        public OutgoingMessageStatus Status { get; set; }

        public DateTime MessageDateTime { get; set; }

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
