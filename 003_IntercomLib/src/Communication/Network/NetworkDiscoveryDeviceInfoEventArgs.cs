/*
 * Event data for the discovery client's OnNetworkDeviceDiscovered, carrying the device found in
 * one reply.
 */
using System;
namespace IntercomLib.Communication.Network
{
    public class NetworkDiscoveryDeviceInfoEventArgs : EventArgs
    {
        public NetworkDiscoveryDeviceInfoEventArgs(NetworkDiscoveryDeviceInfo discoveredDevice)
        {
            DiscoveredDevice = discoveredDevice;
        }

        public NetworkDiscoveryDeviceInfo DiscoveredDevice { get; }
    }
}
