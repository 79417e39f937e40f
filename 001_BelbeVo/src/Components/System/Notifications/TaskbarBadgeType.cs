namespace BelbeVo.Components.System.Notifications
{
	/// <summary>
	/// The default badge icon displayed on the belderix taskbar icon
	/// </summary>
	public enum TaskbarBadgeType
	{
		/// <summary>
		/// None clears the badge.
		/// </summary>
		None = 0,
		NewMessages,
		Disconnected
	}
}
