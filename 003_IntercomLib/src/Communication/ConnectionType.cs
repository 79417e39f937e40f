namespace IntercomLib.Communication
{
    /// <summary>
    /// Zero means success and every failure reason is negative, so a sign test separates the two.
    /// </summary>
    public enum ConnectStatus
    {
        Connected = 0, FailedToConnect = -1, DeviceBlocked = -2, DeviceNotRegistered = -3, DevicePairRequestRejected = -4
    }

    public enum ConnectionType
    {
        Bluetooth, Network, UsbAdb
    }

    public static class IntercomlibConstants
    {
        public const int IclProtocolVersion = 1;
        public const string IclSignatureStringTemplate = "ICLDATA-{0};PVER:{1};";
    }

    public enum OutputCommandDeliveryMethod
    {
        /// <summary>
        /// Delivery method for output objects that will be only delivered if the remote device is online, or connected
        /// </summary>
        ConnectedDeviceOnlineDelivery = 0,
        /// <summary>
        /// The other two delivery methods carry no description; only online delivery is documented.
        /// </summary>
        ConnectedDeviceOfflineDelivery = 1,
        AllRegisteredDevicesDelivery = 2
    }

    public enum OutputCommandObjectDeliveryStatus
    {
        Success = 0, Failed = 1
    }
}
