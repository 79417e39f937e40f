/*
 * Tells SMS messages (0) apart from MMS messages (1).
 */
namespace BelbeVo.Components.Data.Messaging
{
	public enum MessageType
	{
		Sms = 0,
		Mms = 1
	}
}
