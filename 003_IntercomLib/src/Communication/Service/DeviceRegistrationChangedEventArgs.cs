/*
 * Event data naming the remote device that was registered or unregistered, set once at
 * construction.
 */
using System;

namespace IntercomLib.Communication.Service
{
    public class DeviceRegistrationChangedEventArgs : EventArgs
    {
        public DeviceRegistrationChangedEventArgs(RemoteDevice remoteDevice)
        {
            RemoteDevice = remoteDevice;
        }

        public RemoteDevice RemoteDevice { get; }
    }
}
