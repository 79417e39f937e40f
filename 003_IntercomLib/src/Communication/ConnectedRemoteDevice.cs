/*
 * Abstract live connection to a remote device, holding its identity and the stream its data goes
 * through; each subclass defines how Close releases the transport.
 */
using System.IO;

namespace IntercomLib.Communication
{
    public abstract class ConnectedRemoteDevice
    {
        protected ConnectedRemoteDevice(RemoteDevice connectedRemoteDevice, Stream dataStream)
        {
            this.RemoteDevice = connectedRemoteDevice;
            this.DataStream = dataStream;
        }

        public Stream DataStream { get; }
        public RemoteDevice RemoteDevice { get; }

        public abstract void Close();
    }
}
