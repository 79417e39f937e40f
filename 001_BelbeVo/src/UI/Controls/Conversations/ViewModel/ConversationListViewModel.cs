using BelbeVo.Components.Data.Collections;

namespace BelbeVo.UI.Controls.Conversations.ViewModel
{
    /// <summary>
    /// The conversation list, newest conversation first.
    /// </summary>
    public class ConversationListViewModel : SelectableSortedListViewModel<ConversationListItemViewModel>
    {
        public ConversationListViewModel() : base(new ConversationListItemByDateDescComparer())
        {
        }
    }
}
