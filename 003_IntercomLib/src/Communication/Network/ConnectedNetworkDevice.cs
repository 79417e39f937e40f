/*
 * Wraps a connected TCP socket as a ConnectedRemoteDevice. The base class keeps the device and
 * stream, and Close logs, then closes the socket held here.
 */
using System.Net.Sockets;
using LogLib;

namespace IntercomLib.Communication.Network
{
    public class ConnectedNetworkDevice : ConnectedRemoteDevice
    {
        private const string Tag = "ConnectedNetworkDevice";
        private readonly Socket _socket;

        public ConnectedNetworkDevice(RemoteDevice connectedRemoteDevice, System.IO.Stream dataStream, Socket socket) : base(connectedRemoteDevice, dataStream)
        {
            _socket = socket;
        }

        public override void Close()
        {
            Log.D(Tag, () => "Closing network connection: " + RemoteDevice?.DeviceAddressGuid.DeviceAddress);
            _socket.Close();
        }
    }
}
