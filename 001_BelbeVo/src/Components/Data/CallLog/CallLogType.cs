/*
 * Kinds of call log entry; Unknown is -1 and no value is 0.
 */
namespace BelbeVo.Components.Data.CallLog
{
	public enum CallLogType
	{
		Unknown = -1,
		Incoming = 1,
		Outgoing = 2,
		Missed = 3,
		VoiceMail = 4,
		Rejected = 5,
		Blocked = 6,
		AnsweredExternally = 7
	}
}
