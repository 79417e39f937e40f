/*
 * Stages of an outgoing message: local draft, transferring, transferred, sending, sent, and two
 * failure states.
 */
namespace BelbeVo.UI.Controls.Conversations.ViewModel
{
	public enum OutgoingMessageStatus
	{
		None = 0,
		LocalDraft = 1,
		Transferring,
		Transferred,
		Sending,
		Sent,
		FailedToTransfer,
		FailedToSend,
	}
}
