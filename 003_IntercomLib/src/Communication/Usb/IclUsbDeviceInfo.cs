/*
 * Snapshot of one device that adb lists, built by DiscoverDevicesAsync for display. Online,
 * DisplayString gives e.g. "Phone (X1) [online]", using "unknown name" for an empty name. Offline,
 * it shows the address or "unknown", followed by "[not online]".
 */
namespace IntercomLib.Communication.Usb
{
    public class IclUsbDeviceInfo
    {
        public IclUsbDeviceInfo(string deviceName, string deviceAddress, string deviceState, bool isOnline)
        {
            DeviceName = deviceName;
            DeviceAddress = deviceAddress;
            DeviceState = deviceState;
            IsOnline = isOnline;
        }
        public string DeviceName { get; }
        public string DeviceAddress { get; }
        public string DeviceState { get; }
        public bool IsOnline { get; }

        public string DisplayString
        {
            get { return IsOnline ? (string.IsNullOrEmpty(DeviceName) ? "unknown name" : DeviceName) + " (" + DeviceAddress + ") [online]" : 
                                    (!string.IsNullOrEmpty(DeviceAddress)?DeviceAddress:"unknown")+" [not online]"; }
        }
    }
}
