using System;
using System.Windows;
using System.Windows.Input;

namespace BelbeVo.UI.Controls.Conversations
{
    /// <summary>
    /// Carries the pressed conversation row along with the item-selected routed event.
    /// </summary>
    public class ConversationListItemClickEventArgs : RoutedEventArgs
    {
        public ConversationListItemClickEventArgs(RoutedEvent routedEvent, ConversationListItemControl conversationListItemControl) : base(routedEvent)
        {
            ConversationListItemControl = conversationListItemControl;
        }

        public ConversationListItemControl ConversationListItemControl { get; }
    }

    /// <summary>
    /// The conversation list. A row press is reported through ItemSelectedEvent, and the end of
    /// the list through ScrolledToBottomEvent, as in the other lists.
    /// </summary>
    public partial class ConversationListControl : ListUserControl
    {
        public ConversationListControl()
        {
            InitializeComponent();
        }

        private void ItemTemplateControl_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is ConversationListItemControl itemControl))
            {
                throw new Exception("Invalid ConversationListItemControl object (sender cast is NULL).");
            }

            RaiseEvent(new ConversationListItemClickEventArgs(ItemSelectedRoutedEvent, itemControl));
        }
    }
}
