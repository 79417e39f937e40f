/*
 * Finds devices on the local network by broadcasting UDP discovery requests and raising
 * OnNetworkDeviceDiscovered for each matching reply. A background task listens on the reply port
 * while the calling thread sends thirty rounds of requests, pausing 100 ms after each address. A
 * reply counts only if it carries protocol version 1 and this run's random GUID, so answers to
 * other discovery runs are ignored.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace IntercomLib.Communication.Network
{
    public class NetworkDiscoveryClient
    {
        public event EventHandler<NetworkDiscoveryDeviceInfoEventArgs> OnNetworkDeviceDiscovered;

        /// <summary>
        /// Runs the blocking DiscoverDevices on the thread pool; the task completes after the send
        /// rounds and the closing of both clients.
        /// </summary>
        public Task DiscoverDevicesAsync(IPAddress[] broadcastAddresses, int discoveryPort, int discoveryReplyPort)
        {
            return Task.Run(() => DiscoverDevices(broadcastAddresses, discoveryPort, discoveryReplyPort));
        }

        public void DiscoverDevices(IPAddress[] broadcastAddresses, int discoveryPort, int discoveryReplyPort)
        {
            // A new GUID for each call, formatted without dashes ("N"); devices echo it back, and
            // it is used to match their replies.
            var discoveryGuid = Guid.NewGuid().ToString("N");
            var udpClient = new UdpClient { EnableBroadcast = true };
            var udpListenerClient = new UdpClient();

            var receiveEndPoint = new IPEndPoint(IPAddress.Any, discoveryReplyPort);
            // The listener is bound before the sends start, so replies to the first requests can
            // be received.
            udpListenerClient.Client.Bind(receiveEndPoint);

            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    try
                    {
                        var receiveFromEndpoint = new IPEndPoint(IPAddress.Any, discoveryPort);
                        var receiveBytes = udpListenerClient.Receive(ref receiveFromEndpoint);
                        string response = Encoding.UTF8.GetString(receiveBytes);
                        if (!response.StartsWith("VALREVIO-DISCOVERY-REPLY|")) continue;

                        // A valid reply has seven '|' fields: marker, version, GUID, one field not
                        // read here, name, port and address. A parse failure skips only that one
                        // reply.
                        var replyParts = response.Split('|');
                        if (replyParts.Length != 7) continue;

                        int version;
                        string replyGuid;
                        string deviceName;
                        int port;
                        string address;
                        try
                        {
                            version = int.Parse(replyParts[1]);
                            replyGuid = replyParts[2];
                            deviceName = replyParts[4];
                            port = int.Parse(replyParts[5]);
                            address = replyParts[6];
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                        if (version != 1) continue;
                        if (discoveryGuid != replyGuid) continue;
                        // Raised on the listener task's thread, once per accepted reply, so a
                        // device that answers several rounds may be reported several times.
                        OnNetworkDeviceDiscovered?.Invoke(this, new NetworkDiscoveryDeviceInfoEventArgs(new NetworkDiscoveryDeviceInfo(deviceName, address, port)));
                    }
                    catch (Exception)
                    {
                        // An error outside the field parsing, such as a failed Receive, stops
                        // listening for good instead of skipping one reply.
                        break;
                    }
                }
            });
            try
            {
                // Runs 30 rounds, each sending to every address with 100 ms after each send; with
                // two broadcast addresses, sending lasts about 6 seconds.
                for (int i = 30; i > 0; i--)
                {
                    // Each request carries version 1, this run's GUID and the current tick count,
                    // so the payload changes from round to round.
                    var sendBytes = Encoding.ASCII.GetBytes($"VALREVIO-DISCOVERY|1|{discoveryGuid}|{DateTime.Now.Ticks}");
                    var endPoints = broadcastAddresses.Select(x => new IPEndPoint(x, discoveryPort));
                    foreach (var endpoint in endPoints)
                    {
                        udpClient.Send(sendBytes, sendBytes.Length, endpoint);
                        Thread.Sleep(100);
                    }
                }
            }
            finally
            {
                // Closing the listener also ends its receive loop, whether or not a send failed.
                udpClient.Close();
                udpListenerClient.Close();
            }
        }

    }
}
