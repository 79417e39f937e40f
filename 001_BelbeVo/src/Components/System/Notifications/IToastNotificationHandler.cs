namespace BelbeVo.Components.System.Notifications
{
	/// <summary>
	/// Handler for <see cref="IToastNotification"/> instances. Responsible for notification display and notification actions
	/// </summary>
	public interface IToastNotificationHandler
	{
		/// <summary>
		/// Shows the toast and sets the taskbar badge at the same time.
		/// </summary>
		void Notify(IToastNotification notification, TaskbarBadgeType badgeType);

		void SetTaskbarBadge(TaskbarBadgeType badgeType);
		void EnableNotifications();
		/// <summary>
		/// Suppressed notifications stay off until EnableNotifications is called.
		/// </summary>
		void SuppressNotifications();
		void ClearNotificationHistory();
		/// <summary>
		/// Limits how many notifications are kept in history.
		/// </summary>
		void SetMaxHistoryCount(int maxHistoryCount);

		/// <summary>
		/// Can be used by independent components to disable/enable the notifications mechanism
		/// otherwise unavailable command interfaces will prevent normal operation and flash notifications
		/// </summary>
		bool TaskBarIconNotificationEnabled { get; set; }
	}
}
