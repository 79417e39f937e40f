/*
 * Tests the messaging library the app builds on: XML object serialization under each property
 * value encoding, deflate compression, UDP device discovery over loopback, and the thread group.
 * SampleData is both a serializable object and its own creator, so registering one instance with
 * the factory lets the serializer rebuild objects from their name. In the discovery test a
 * UdpClient plays the phone: it receives the probe, answers on the reply port, and the test checks
 * the device that the client's event reports.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IntercomLib.Communication;
using IntercomLib.Communication.Network;
using IntercomLib.Objects;
using IntercomLib.Objects.Data;
using IntercomLib.Objects.Data.Icl;
using IntercomLib.Objects.Factory;
using IntercomLib.Objects.Serialization.Xml;
using IntercomLib.Threading;
using Xunit;

namespace BelbeVo.Tests
{
    public class IntercomLibTests
    {
        private class SampleData : IclDataObject, IIclObjectCreator
        {
            public string[] Items;
            public HelloParameter[] Parameters;
            public override int Version => 1;
            public override int VersionMin => 1;
            public override string Name => "sample.test";

            public override void SetPropertyValues(PropertyValueCollection values, int version)
            {
                // Reads back the properties under the names GetPropertyValues writes. Each element
                // of the nested list is a HelloParameterIclDataObject, unwrapped to its
                // HelloParameter.
                Items = values.GetPropertyValueAsStringArray("Items");
                Parameters = values.GetPropertyValueAsIclObjectList("Parameters").GetChildElements()
                    .Select(e => ((HelloParameterIclDataObject)e.IclObject).DataObject).ToArray();
            }

            public override PropertyValueCollection GetPropertyValues()
            {
                var values = new PropertyValueCollection(Name);
                values.AddPropertyValue("Items", Items);
                values.AddPropertyValue("Parameters", Parameters.Select(p => (IclObject)new HelloParameterIclDataObject(p)));
                return values;
            }

            /// <summary>
            /// Creates a blank instance only for its own name; any other name gives null.
            /// </summary>
            public IclObject Create(string name) => name == Name ? new SampleData() : null;
        }

        [Theory]
        [InlineData(PropertyValueEncoding.NoEncoding)]
        [InlineData(PropertyValueEncoding.Base64)]
        [InlineData(PropertyValueEncoding.WrapWithCData)]
        public void SerializerRoundTripKeepsStringArrayAndNestedObjects(PropertyValueEncoding encoding)
        {
            var factory = new IclObjectFactory();
            factory.RegisterObjectCreator(IclDataObject.ObjectSignatureString, new SampleData());
            var serializer = new IclObjectXmlSerializer(factory, encoding);
            // The strings include XML special characters, an empty string, a CDATA terminator and
            // a non-ASCII letter, all of which each encoding must carry unchanged.
            var sent = new SampleData
            {
                Items = new[] { "+4912 <&>", "", "x]]>y ü" },
                Parameters = new[] { new HelloParameter("IsUnlocked", "1"), new HelloParameter("LogRemote", "a]]>b") }
            };
            var stream = new MemoryStream();
            serializer.Serialize(sent, stream);
            stream.Position = 0;

            var got = (SampleData)serializer.Deserialize(stream).IclObject;

            Assert.Equal(sent.Items, got.Items);
            Assert.Equal(sent.Parameters.Select(p => p.Key + "=" + p.Value), got.Parameters.Select(p => p.Key + "=" + p.Value));
        }

        [Fact]
        public void InflateReadsWhatDeflateWrites()
        {
            var data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("conversation ", 200)));
            // Three bytes are put in front so that Inflate's offset argument must skip them.
            var prefixed = new byte[] { 7, 7, 7 }.Concat(CompressionHelper.Deflate(data)).ToArray();

            Assert.Equal(data, CompressionHelper.Inflate(CompressionHelper.Deflate(data)));
            Assert.Equal(data, CompressionHelper.Inflate(prefixed, 3));
        }

        /// <summary>
        /// The Wi-Fi page sends its discovery to the broadcast addresses; 127.255.255.255 is the
        /// loopback net's own broadcast address, so the probe stays on this machine.
        /// </summary>
        [Fact]
        public async Task DiscoveryProbeToABroadcastAddressIsAnsweredWithNameAddressAndPort()
        {
            using var phone = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
            // The phone socket is bound to any free port, which then serves as the discovery port
            // the client sends to.
            int discoveryPort = ((IPEndPoint)phone.Client.LocalEndPoint).Port;
            int replyPort;
            // Binding a socket and releasing it at once finds a free port that the client can then
            // bind for replies.
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                replyPort = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
            var client = new NetworkDiscoveryClient();
            var found = new TaskCompletionSource<NetworkDiscoveryDeviceInfo>();
            client.OnNetworkDeviceDiscovered += (s, e) => found.TrySetResult(e.DiscoveredDevice);
            // Discovery starts here but is awaited only after the reply has been handled.
            var discovery = client.DiscoverDevicesAsync(new[] { IPAddress.Parse("127.255.255.255") }, discoveryPort, replyPort);

            var request = await phone.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(10));
            Assert.StartsWith("VALREVIO-DISCOVERY|1|", Encoding.ASCII.GetString(request.Buffer));
            // The probe is ASCII text with fields split by "|". Its third field is the id the
            // reply has to echo.
            var guid = Encoding.ASCII.GetString(request.Buffer).Split('|')[2];
            // The reply echoes that id, then gives the phone's own id, its name, its port and its
            // address.
            var reply = Encoding.UTF8.GetBytes($"VALREVIO-DISCOVERY-REPLY|1|{guid}|phone-guid|Pixel 7|9000|127.0.0.1");
            await phone.SendAsync(reply, reply.Length, new IPEndPoint(IPAddress.Loopback, replyPort));
            var device = await found.Task.WaitAsync(TimeSpan.FromSeconds(10));

            Assert.Equal(("Pixel 7", "127.0.0.1", 9000), (device.Name, device.Address, device.Port));
            await discovery;

            // A send that fails (an IPv6 address on the IPv4 socket) still releases the reply port.
            Assert.ThrowsAny<Exception>(() => client.DiscoverDevices(new[] { IPAddress.IPv6Loopback }, discoveryPort, replyPort));
            // Binding the reply port again would throw if the failed call had kept it bound.
            using var again = new UdpClient(new IPEndPoint(IPAddress.Any, replyPort));
        }

        [Fact]
        public void ThreadGroupStartsThreadsAddedAfterOthersFinished()
        {
            // The first thread has finished before the second is added. The second StartAll must
            // start the newly added thread, which sets the event, and the wait is bounded to ten
            // seconds.
            var group = new ThreadGroup();
            var first = new Thread(() => { });
            group.AddThread(first);
            group.StartAll();
            first.Join();
            var ran = new ManualResetEventSlim();
            group.AddThread(new Thread(ran.Set));
            group.StartAll();
            Assert.True(ran.Wait(TimeSpan.FromSeconds(10)));
        }
    }
}
