using System.ComponentModel;

namespace BelbeVo.Components.Data.Messaging
{
    /// <summary>
    /// The message being written in a compose box. Only SMS can be sent.
    /// </summary>
    public class ComposedMessageData : INotifyPropertyChanged
    {
        private string _messageText = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public string MessageText
        {
            get => _messageText;
            set
            {
                if (_messageText == value) return;
                _messageText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MessageText)));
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
