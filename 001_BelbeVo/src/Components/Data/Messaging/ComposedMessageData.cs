using BelbeVo.Components.Wpf;

namespace BelbeVo.Components.Data.Messaging
{
    /// <summary>
    /// The message being written in a compose box. Only SMS can be sent.
    /// </summary>
    public class ComposedMessageData : ViewModelBase
    {
        private string _messageText = string.Empty;

        public string MessageText
        {
            get => _messageText;
            set
            {
                if (_messageText == value) return;
                _messageText = value;
                OnPropertyChanged();
            }
        }

        public MessageType MessageType { get; set; } = MessageType.Sms;

        /// <summary>
        /// Empties the text after the message was sent.
        /// </summary>
        public void ClearMessageData()
        {
            MessageText = string.Empty;
        }
    }
}
