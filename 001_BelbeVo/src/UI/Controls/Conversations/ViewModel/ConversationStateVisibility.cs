/*
 * Like ConversationState, plus one value that covers both new and existing conversations.
 */
namespace BelbeVo.UI.Controls.Conversations.ViewModel
{
	public enum ConversationStateVisibility
	{
		NoConversation = 0,
		NewConversation,
		NewAndExistingConversation,
		ExistingConversation
	}
}
