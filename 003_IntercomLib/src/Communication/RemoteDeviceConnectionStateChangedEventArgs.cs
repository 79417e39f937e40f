/*
 * Immutable event payload for a change in a remote device's connection state: the device, its
 * connection info, the new state and a message. The constructor stores its arguments without
 * checks, so any of them may be null.
 */
using System;

namespace IntercomLib.Communication
{
    public class RemoteDeviceConnectionStateChangedEventArgs : EventArgs
    {
        public RemoteDevice RemoteDevice { get; }
        public ConnectedRemoteDeviceInfo RemoteDeviceInfo { get; }
        public RemoteDeviceConnectionState RemoteDeviceConnectionState { get; }
        public string Message { get; }

        public RemoteDeviceConnectionStateChangedEventArgs(RemoteDevice remoteDevice, ConnectedRemoteDeviceInfo remoteDeviceInfo, 
            RemoteDeviceConnectionState remoteDeviceConnectionState, string message)
        {
            this.RemoteDevice = remoteDevice;
            this.RemoteDeviceInfo = remoteDeviceInfo;
            this.RemoteDeviceConnectionState = remoteDeviceConnectionState;
            this.Message = message;
        }
    }
}
