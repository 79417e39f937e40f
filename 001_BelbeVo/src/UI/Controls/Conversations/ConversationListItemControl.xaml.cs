namespace BelbeVo.UI.Controls.Conversations
{
    /// <summary>
    /// One row of the conversation list. Clicks are reported by the parent list.
    /// </summary>
    public partial class ConversationListItemControl : ListItemUserControl
    {
        public ConversationListItemControl()
        {
            InitializeComponent();
        }
    }
}
