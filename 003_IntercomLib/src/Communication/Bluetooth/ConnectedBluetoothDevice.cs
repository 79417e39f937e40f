/*
 * Wraps an established Bluetooth connection as a ConnectedRemoteDevice: the base class keeps the
 * remote device and data stream, and this class holds the BluetoothClient so that Close can shut
 * the connection down.
 */
using System.IO;
using InTheHand.Net.Sockets;
using LogLib;

namespace IntercomLib.Communication.Bluetooth
{
    public class ConnectedBluetoothDevice : ConnectedRemoteDevice
    {
        private readonly BluetoothClient _bluetoothClient;
        private const string Tag = "ConnectedBluetoothDevice";

        public ConnectedBluetoothDevice(RemoteDevice connectedRemoteDevice, Stream dataStream,
            BluetoothClient bluetoothClient) : base(connectedRemoteDevice, dataStream)
        {
            _bluetoothClient = bluetoothClient;
        }

        /// <summary>
        /// Closes the held BluetoothClient between two debug log entries. The null-conditional lets
        /// the message lambdas build even when RemoteDevice is null.
        /// </summary>
        public override void Close()
        {
            Log.D(Tag, () => "Closing bluetooth connection: " + RemoteDevice?.DeviceAddressGuid.DeviceAddress);
            _bluetoothClient.Close();
            Log.D(Tag, () => "Bluetooth connection closed: " + RemoteDevice?.DeviceAddressGuid.DeviceAddress);
        }
    }
}
