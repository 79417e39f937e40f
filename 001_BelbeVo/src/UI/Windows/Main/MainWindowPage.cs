namespace BelbeVo.UI.Windows.Main
{
	/// <summary>
	/// Unknown is -1, so NoDeviceRegistered is the default value.
	/// </summary>
	public enum MainWindowPage
	{
		Unknown = -1,
		NoDeviceRegistered = 0,
		NoDeviceConnected,
		ConnectingDevice,
		DisconnectingDevice,
		Messaging
	}
}
