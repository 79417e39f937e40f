/*
 * Severity levels for notifications: Normal (0), Warning and Error.
 */
namespace BelbeVo.UI.Controls.Messaging.ViewModel
{
	public enum NotificationSeverity
	{
		Normal = 0,
		Warning,
		Error
	}
}
