/*
 * Network transport for the communication layer. It opens outgoing IPv4 TCP connections to
 * "ip:port" addresses and reports the outcome as a ConnectDeviceResult; Init does nothing, and
 * Start and Stop only log. A successful connection is wrapped in a ConnectedNetworkDevice that
 * owns the socket and a NetworkStream over it. A static helper computes broadcast addresses for
 * the machine's active Ethernet and Wi-Fi interfaces.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using LogLib;

namespace IntercomLib.Communication.Network
{
    public class NetworkCommunicationServer : CommunicationServerBase
    {
        private const string Tag = "ICL:NetComSrv";

        public NetworkCommunicationServer(BlockingCollection<ConnectedRemoteDevice> connectionQueue) : base(connectionQueue) { }

        public override ConnectionType ConnectionType => ConnectionType.Network;
        public override string Name => "NetworkCommunicationServer";
        public override void Init() { }

        public override void Start()
        {
            Log.D(Tag, () => "Starting network communication server");
        }

        public override void Stop()
        {
            Log.D(Tag, () => "Stopping network communication server");
        }

        /// <summary>
        /// Does not throw. A malformed address and any connect failure both become FailedToConnect
        /// results carrying a message, and a socket created before the failure is closed.
        /// </summary>
        public override ConnectDeviceResult ConnectDevice(string deviceAddress)
        {
            Socket socket = null;
            try
            {
                string ipAddressString;
                int tcpPort;
                try
                {
                    // The address must split into exactly two parts on ':'. A non-numeric port
                    // makes int.Parse throw, which the catch below turns into the same
                    // invalid-address result.
                    var addressParts = deviceAddress.Split(':');
                    if (addressParts.Length != 2)
                    {
                        return new ConnectDeviceResult(ConnectStatus.FailedToConnect, $"Invalid remote device address: {deviceAddress}");
                    }
                    ipAddressString = addressParts[0];
                    tcpPort = int.Parse(addressParts[1]);
                }
                catch (Exception)
                {
                    return new ConnectDeviceResult(ConnectStatus.FailedToConnect, $"Invalid remote device address: {deviceAddress}");
                }
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                Log.D(Tag, () => $"Connecting device: {ipAddressString}:{tcpPort}");
                // IPAddress.Parse accepts only literal addresses, not host names, and the outer
                // handler catches its parse error.
                socket.Connect(IPAddress.Parse(ipAddressString), tcpPort);
                Log.D(Tag, () => $"Device {ipAddressString}:{tcpPort} connected");
                return new ConnectDeviceResult(ConnectStatus.Connected, new ConnectedNetworkDevice(new RemoteDevice(ConnectionType.Network, deviceAddress), new NetworkStream(socket), socket));
            }
            catch (Exception e)
            {
                Log.E(Tag, e.Message);
                socket?.Close();
                return new ConnectDeviceResult(ConnectStatus.FailedToConnect, e.Message);
            }
        }

        public static IPAddress[] GetBroadcastAddresses()
        {
            var networks = NetworkInterface.GetAllNetworkInterfaces()
                .Where(x => x.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                            x.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                .Where(x => x.OperationalStatus == OperationalStatus.Up)
                .SelectMany(xx => xx.GetIPProperties().UnicastAddresses)
                .Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork)
                .ToList();

            var addresses = new System.Collections.Generic.List<IPAddress>();

            foreach (var ip in networks)
            {
                var ipBytes = ip.Address.GetAddressBytes();
                var maskBytes = ip.IPv4Mask.GetAddressBytes();
                // Skips any address whose mask has a different byte length, since the bytes are
                // combined pairwise.
                if (ipBytes.Length != maskBytes.Length)
                {
                    continue;
                }
                var broadcast = new byte[ipBytes.Length];
                for (var i = 0; i < ipBytes.Length; i++)
                {
                    // XOR with 255 inverts the mask byte into the host bits, and OR sets those
                    // bits to 1.
                    broadcast[i] = (byte)(ipBytes[i] | (maskBytes[i] ^ 255));
                }

                addresses.Add(new IPAddress(broadcast));
            }
            return addresses.ToArray();
        }
    }
}
