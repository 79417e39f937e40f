using System.Windows.Media.Imaging;
using BelbeVo.Components.Util;
using BelbeVo.Components.Wpf;
using BelbeVo.Components.Wpf.Controls.FormattedTextBlock;

namespace BelbeVo.UI.Controls.Conversations.ViewModel
{
    /// <summary>
    /// One part of a message as the message controls show it. UseConversationBackground tells a
    /// received part to take the conversation's colour for its speech bubble.
    /// </summary>
    public abstract class ConversationMessageItemBaseViewModel : ViewModelBase
    {
        protected ConversationMessageItemBaseViewModel(MessageDirection direction, bool useConversationBackground)
        {
            Direction = direction;
            UseConversationBackground = useConversationBackground;
        }

        public MessageDirection Direction { get; }

        public bool UseConversationBackground { get; }
    }

    public class ConversationMessageItemTextViewModel : ConversationMessageItemBaseViewModel
    {
        public ConversationMessageItemTextViewModel(MessageDirection direction, bool useConversationBackground,
            IFormattedTextBlockParser formattedTextBlockParser) : base(direction, useConversationBackground)
        {
            FormattedTextBlockParser = formattedTextBlockParser;
        }

        public IFormattedTextBlockParser FormattedTextBlockParser { get; }

        public string Text { get; set; }
    }

    /// <summary>
    /// A part held as raw bytes. A part sent without a name gets one from its content type.
    /// </summary>
    public class ConversationMessageItemBinaryViewModel : ConversationMessageItemBaseViewModel
    {
        public ConversationMessageItemBinaryViewModel(MessageDirection direction, bool useConversationBackground,
            string contentType, byte[] data, string fileName = null) : base(direction, useConversationBackground)
        {
            ContentType = contentType;
            Data = data;
            FileName = string.IsNullOrEmpty(fileName) ? MmsFileHelpers.CreateFallbackFileName(contentType) : fileName;
        }

        public string FileName { get; }

        public string ContentType { get; }

        public byte[] Data { get; }

        /// <summary>
        /// Opening through the shell is offered only for types with a known file extension;
        /// anything else is saved instead.
        /// </summary>
        public bool OpenByShellEnabled => ContentTypeHelpers.GetExtensionFromContentType(ContentType ?? "") != null;
    }

    /// <summary>
    /// An image part; ImageSource holds the picture once the image control has decoded it.
    /// </summary>
    public class ConversationMessageItemImageViewModel : ConversationMessageItemBinaryViewModel
    {
        public ConversationMessageItemImageViewModel(MessageDirection direction, bool useConversationBackground,
            string contentType, byte[] data, string fileName = null)
            : base(direction, useConversationBackground, contentType, data, fileName)
        {
        }

        public BitmapSource ImageSource { get; set; }
    }
}
