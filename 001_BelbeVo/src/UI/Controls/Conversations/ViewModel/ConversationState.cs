/*
 * Whether there is no conversation, a new one, or an existing one.
 */
namespace BelbeVo.UI.Controls.Conversations.ViewModel
{
	public enum ConversationState
	{
		NoConversation = 0,
		NewConversation = 1,
		ExistingConversation = 2
	}
}
