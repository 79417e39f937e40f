// Stand-in for InTheHand.Net.Sockets (32feet.NET): an RFCOMM client that opens a loopback TCP
// connection to the phone stand-in named in BELBEVO_BLUETOOTH_DEVICES, and the device inquiry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using InTheHand.Net.Bluetooth;

namespace InTheHand.Net.Sockets
{
    public class BluetoothDeviceInfo
    {
        internal BluetoothDeviceInfo(BluetoothAddress address, PhoneInRange phone)
        {
            DeviceAddress = address;
            DeviceName = phone.Name;
            Connected = phone.OpenConnections > 0;
            // Authenticated and Remembered both copy this process's pairing flag, unlike
            // 32feet.NET, which reads them from the system's Bluetooth stack.
            Authenticated = phone.Paired;
            Remembered = phone.Paired;
            // LastSeen is simply the query time in this stub.
            LastSeen = DateTime.Now;
            LastUsed = phone.LastUsed;
        }

        public string DeviceName { get; }
        public BluetoothAddress DeviceAddress { get; }
        public bool Connected { get; }
        public bool Authenticated { get; }
        public bool Remembered { get; }
        public DateTime LastSeen { get; }
        public DateTime LastUsed { get; }
    }

    public class BluetoothClient
    {
        private TcpClient _tcpClient;
        private PhoneInRange _phone;

        /// <summary>
        /// Connects to the phone's end point; a phone out of range fails as an unreachable host.
        /// </summary>
        public void Connect(BluetoothEndPoint remoteEP)
        {
            PhoneInRange phone;
            lock (BluetoothStandIn.Lock)
            {
                if (!BluetoothStandIn.PhonesInRange().TryGetValue(remoteEP.Address.Value, out phone))
                {
                    throw new SocketException((int)SocketError.HostUnreachable);
                }
            }
            var tcpClient = new TcpClient();
            // Unlike 32feet.NET, which opens an RFCOMM channel, this stub opens a TCP connection
            // to the phone's end point from the setting.
            tcpClient.Connect(phone.EndPoint);
            lock (BluetoothStandIn.Lock)
            {
                phone.OpenConnections++;
                phone.LastUsed = DateTime.Now;
            }
            _tcpClient = tcpClient;
            _phone = phone;
        }

        public Stream GetStream()
        {
            if (_tcpClient == null)
            {
                throw new InvalidOperationException("Not connected.");
            }
            return _tcpClient.GetStream();
        }

        public void Close()
        {
            if (_tcpClient == null)
            {
                return;
            }
            _tcpClient.Close();
            _tcpClient = null;
            lock (BluetoothStandIn.Lock)
            {
                _phone.OpenConnections--;
            }
        }

        /// <summary>Lists the phones in range, filtered by their pairing state.</summary>
        public BluetoothDeviceInfo[] DiscoverDevices(int maxDevices, bool authenticated, bool remembered, bool unknown,
            bool discoverableOnly)
        {
            var result = new List<BluetoothDeviceInfo>();
            lock (BluetoothStandIn.Lock)
            {
                foreach (var pair in BluetoothStandIn.PhonesInRange())
                {
                    bool wanted = pair.Value.Paired ? authenticated || remembered : unknown || discoverableOnly;
                    if (wanted && result.Count < maxDevices)
                    {
                        result.Add(new BluetoothDeviceInfo(new BluetoothAddress(pair.Key), pair.Value));
                    }
                }
            }
            return result.ToArray();
        }
    }
}
