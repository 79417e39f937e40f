namespace BelbeVo.UI.Windows.Main.ViewModel
{
    /// <summary>
    /// <para>
    /// The different pages a MainWindows can show its users.
    /// </para>
    /// </summary>
    public enum MainWindowPage
    {
        /// <summary>
        /// <para>
        /// In case this is the initial request (no value provided)
        /// </para>
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// <para>
        /// There is no registered device at all
        /// </para>
        /// </summary>
        NoDeviceRegistered = 0,

        /// <summary>
        /// <para>
        /// No registered device is connected
        /// </para>
        /// </summary>
        NoDeviceConnected = 1,

        /// <summary>
        /// <para>
        /// A device is currently connecting
        /// </para>
        /// </summary>
        ConnectingDevice = 2,

        /// <summary>
        /// <para>
        /// The device is currently disconnecting
        /// </para>
        /// </summary>
        DisconnectingDevice = 3,

        /// <summary>
        /// <para>
        /// A device is connected and we are good to go for SMS/MMS messaging.
        /// </para>
        /// </summary>
        Messaging = 4
    }
}
