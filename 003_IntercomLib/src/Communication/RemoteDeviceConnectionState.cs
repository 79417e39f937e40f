/*
 * Connection lifecycle states; teardown and failure states are negative, progress states zero or
 * above.
 */
namespace IntercomLib.Communication
{
    public enum RemoteDeviceConnectionState
    {
        Connecting = 0, 
        ConnectionEstablished = 1,
        Connected = 2,
        Disconnecting = -2,
        Disconnected = -1,
        FailedToConnect = -3,
        ConnectionInterrupted = -4
    }
}
