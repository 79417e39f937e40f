/*
 * Holds the toast action string for showing a conversation.
 */
namespace BelbeVo.Components.Data.Messaging
{
	public static class MessagingToastNotificationParameterCodes
	{
		public const string ShowConversationAction = "show-conversation";
	}
}
