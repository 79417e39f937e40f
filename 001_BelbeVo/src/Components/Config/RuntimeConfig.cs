namespace BelbeVo.Components.Config
{
	// Non-persistent configuration values for the current session only. These are typically only set programatically by the app.
	public static class RuntimeConfig
	{
		/// <summary>
		/// Is the client wants to ignore the newer version available for update.
		/// </summary>
		public static bool IsClientUpdateCheckDismissed { get; set; } = false;
	}
}
