/*
 * Mutable description of a network device: its name, address, connection and remembered flags, and
 * last-seen and last-used times.
 */
using System;

namespace IntercomLib.Communication.Network
{
    public class IclNetworkDeviceInfo
    {
        public IclNetworkDeviceInfo() { }

        public string DeviceName { get; set; }
        public string DeviceAddress { get; set; }
        public bool Connected { get; set; }
        public bool Remembered { get; set; }
        public DateTime LastSeen { get; set; }
        public DateTime LastUsed { get; set; }

        /// <summary>
        /// Returns the name unless it is null or empty, and the address otherwise.
        /// </summary>
        public string DeviceNameOrAddress
        {
            get
            {
                return !string.IsNullOrEmpty(DeviceName) ? DeviceName : DeviceAddress;
            }
        }
    }
}
