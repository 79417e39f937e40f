/*
 * Whether a message was received (0) or sent (1).
 */
namespace BelbeVo.UI.Controls.Conversations.ViewModel
{
	public enum MessageDirection
	{
		Received = 0,
		Sent
	}
}
