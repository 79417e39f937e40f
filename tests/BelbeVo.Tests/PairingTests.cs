using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using IntercomLib.Communication;
using IntercomLib.Communication.Network;
using IntercomLib.Communication.Service;
using IntercomLib.Data.Repository.Sql;
using IntercomLib.Objects.Data;
using IntercomLib.Objects.Factory;
using IntercomLib.Objects.Serialization.Xml;
using PhoneStandIn;
using Xunit;

namespace BelbeVo.Tests
{
    /// <summary>
    /// What the pairing wizard and the device manager call below their views: the Wi-Fi page's
    /// discovery probe and the device manager's reconnect.
    /// </summary>
    [Collection("Log")]
    public class PairingTests
    {
        /// <summary>
        /// The Wi-Fi page sends its discovery to the broadcast addresses; 127.255.255.255 is the
        /// loopback net's own broadcast address, so the send stays on this machine.
        /// </summary>
        [Fact]
        public async Task DiscoveryProbeSentToABroadcastAddressReachesAListener()
        {
            using var phone = new System.Net.Sockets.UdpClient(new IPEndPoint(IPAddress.Any, 0));
            int replyPort;
            using (var probe = new System.Net.Sockets.UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                replyPort = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            var discovery = new NetworkDiscoveryClient().DiscoverDevicesAsync(new[] { IPAddress.Parse("127.255.255.255") }, ((IPEndPoint)phone.Client.LocalEndPoint).Port, replyPort);

            var request = await phone.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(10));

            Assert.StartsWith("VALREVIO-DISCOVERY|1|", System.Text.Encoding.ASCII.GetString(request.Buffer));
            await discovery;
        }

        /// <summary>
        /// After its options change, the device manager reconnects the connected device by
        /// connecting it again.
        /// </summary>
        [Fact]
        public void ConnectingTheConnectedDeviceAgainReconnectsIt()
        {
            using var db = new CommunicationServiceTests.TestDb(Path.Combine(Directory.CreateTempSubdirectory("i12").FullName, "icl.db"));
            using var phone = new Phone(new PhoneOptions());
            phone.Start();
            var service = new IclCommunicationService("BeldeRix", 1, 0, "pc-guid", "Test PC", Guid.NewGuid().ToString(), new HelloParameters(),
                new IclObjectXmlSerializer(new IclObjectFactory(), PropertyValueEncoding.WrapWithCData), new IclSqlSingletonRepositoryFactory(db.Connection));
            service.Start();
            var device = new RemoteDevice(ConnectionType.Network, "127.0.0.1:" + phone.Port);
            Assert.Equal(ConnectStatus.Connected, service.ConnectDevice(device, true).ConnectionStatus);

            var again = service.ConnectDevice(new RemoteDevice(device.DeviceAddressGuid), false);

            Assert.Equal(ConnectStatus.Connected, again.ConnectionStatus);
            service.Stop();
        }
    }
}
