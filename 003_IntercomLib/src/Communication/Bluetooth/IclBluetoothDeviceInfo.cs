/*
 * Holds a snapshot of one Bluetooth device: its name, address, connection, authentication and
 * remembered flags, and last-seen and last-used times. All of these are set once in the
 * constructor, and only Authenticated can change afterwards.
 */
using System;

namespace IntercomLib.Communication.Bluetooth
{
    public class IclBluetoothDeviceInfo
    {
        public IclBluetoothDeviceInfo(string deviceName, string deviceAddress, bool connected, bool authenticated, bool remembered,
            DateTime lastSeen, DateTime lastUsed)
        {
            LastUsed = lastUsed;
            LastSeen = lastSeen;
            DeviceName = deviceName;
            DeviceAddress = deviceAddress;
            Connected = connected;
            Remembered = remembered;
            Authenticated = authenticated;
        }

        public string DeviceName { get; }
        public string DeviceAddress { get; }
        public bool Connected { get; }
        public bool Authenticated { get; set; }
        public bool Remembered { get; }
        public DateTime LastSeen { get; }
        public DateTime LastUsed { get; }

        /// <summary>
        /// Falls back to the address when the name is null or empty, so a device with an empty name
        /// is shown by its address.
        /// </summary>
        public string DeviceNameOrAddress => !string.IsNullOrEmpty(DeviceName) ? DeviceName : DeviceAddress;
    }
}
