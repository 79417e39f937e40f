/*
 * Immutable outcome of a connection attempt: a status plus either the connected device or a status
 * message. The two-argument constructors cover success (device, no message) and failure (message,
 * no device), and each leaves the omitted field null.
 */
namespace IntercomLib.Communication
{
    public class ConnectDeviceResult
    {
        public ConnectDeviceResult(ConnectStatus connectionState, ConnectedRemoteDevice connectedRemoteDevice) : this(connectionState, connectedRemoteDevice, null){}

        public ConnectDeviceResult(ConnectStatus connectionState, string statusMessage) : this(connectionState, null, statusMessage){}

        public ConnectDeviceResult(ConnectStatus connectionState, ConnectedRemoteDevice connectedRemoteDevice, string statusMessage)
        {
            ConnectionStatus = connectionState;
            StatusMessage = statusMessage;
            ConnectedRemoteDevice = connectedRemoteDevice;
        }

        public ConnectedRemoteDevice ConnectedRemoteDevice { get; }
        public ConnectStatus ConnectionStatus { get; }
        public string StatusMessage { get; }
    }
}
