/*
 * USB device connection whose stream runs over a loopback socket. The socket is kept here so that
 * Close can shut it. The log message is built lazily, and ?. lets it log a null address when
 * RemoteDevice is null.
 */
using System.IO;
using System.Net.Sockets;
using LogLib;

namespace IntercomLib.Communication.Usb
{
    public class ConnectedUsbDevice : ConnectedRemoteDevice
    {
        private const string Tag = "ConnectedUsbDevice";
       
        private readonly Socket _socket;

        public ConnectedUsbDevice(RemoteDevice connectedRemoteDevice, Stream dataStream, Socket socket) : base(connectedRemoteDevice, dataStream)
        {
            _socket = socket;
        }

        public override void Close()
        {
            Log.D(Tag, () => "Closing USB network connection: " + RemoteDevice?.DeviceAddressGuid.DeviceAddress);
            _socket.Close();
        }
    }
}
