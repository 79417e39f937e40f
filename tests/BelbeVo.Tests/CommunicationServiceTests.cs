using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using IntercomLib.Communication;
using IntercomLib.Communication.Service;
using IntercomLib.Data.Repository.Sql;
using IntercomLib.Objects;
using IntercomLib.Objects.Commands;
using IntercomLib.Objects.Commands.Icl;
using IntercomLib.Objects.Data;
using IntercomLib.Objects.Factory;
using IntercomLib.Objects.Serialization.Xml;
using PhoneStandIn;
using Xunit;

namespace BelbeVo.Tests
{
    // In the "Log" collection because the library logs from its threads while LogLibTests count lines.
    [Collection("Log")]
    public class CommunicationServiceTests : IDisposable
    {
        private const string PingName = "ping.test.cmd.icl";
        /// <summary>
        /// TestCreator maps this name to PingResult, and the phone's ping handler sends its reply
        /// under this name.
        /// </summary>
        private const string PingResultName = "result.ping.test.cmd.icl";
        /// <summary>
        /// The phone pushes commands under this name, and WorkResult uses it with "-result"
        /// appended, which is the handler key the phone registers in the work test.
        /// </summary>
        private const string WorkName = "work.test.cmd.icl";

        /// <summary>
        /// Concrete Sqlite context for the tests. It declares app schema version 0 and returns no
        /// upgrade script.
        /// </summary>
        internal class TestDb : IclLibSqliteContext
        {
            public TestDb(string fileName) : base(fileName) { }
            protected override uint AppDbSchemaVersion => 0;
            protected override string GetAppDbSchemaUpgradeScript(uint appDbSchemaVersion) => null;
        }

        /// <summary>
        /// Not executable on the PC, so an enqueued ping goes to the phone. Execute throws if it is
        /// ever run locally.
        /// </summary>
        private class PingCommand : IclCommand
        {
            public override string Name => PingName;
            public override int Version => 1;
            public override int VersionMin => 1;
            public override bool IsExecutableOnThisPlatform => false;
            /// <summary>
            /// A public mutable field, so one test can give the third of its pings
            /// ZapAtMostOneDuplicate while the others keep ZapNone.
            /// </summary>
            public MultiInstanceBehaviour Behaviour = MultiInstanceBehaviour.ZapNone;
            public override MultiInstanceBehaviour MultiInstanceBehaviour => Behaviour;
            public override IclCommandResult Execute(CommandExecutionContext context, int commandVersion) => throw new NotExecutableOnThisPlatformException();
        }

        private class PingResult : IclCommandResult
        {
            public override string Name => PingResultName;
            public override int Version => 1;
            public override int VersionMin => 1;
            /// <summary>
            /// Adding to the static Processed collection is the only way tests observe that the
            /// service handled the phone's reply.
            /// </summary>
            public override void ProcessCommandResult(CommandExecutionContext context, int commandVersion) => Processed.Add(this);
        }

        // Runs on the PC; a second one arriving while the first runs is refused as already running.
        private class WorkCommand : IclCommand
        {
            /// <summary>
            /// Starts at zero, so Execute blocks until the test calls Release or 5 s pass. This
            /// keeps the first WorkCommand running while the second one arrives.
            /// </summary>
            public static readonly SemaphoreSlim Gate = new SemaphoreSlim(0);
            public override string Name => WorkName;
            public override int Version => 1;
            public override int VersionMin => 1;
            public override bool IsExecutableOnThisPlatform => true;
            /// <summary>
            /// Single is the behaviour under which the second instance is refused while the first
            /// runs.
            /// </summary>
            public override MultiInstanceBehaviour MultiInstanceBehaviour => MultiInstanceBehaviour.Single;

            public override IclCommandResult Execute(CommandExecutionContext context, int commandVersion)
            {
                // The result of Wait is ignored: after a timeout, the command completes just as it
                // does after a release.
                Gate.Wait(5000);
                // The result carries this command's Guid as its source, which the work test checks
                // against the first pushed command.
                return new WorkResult(Guid);
            }
        }

        private class WorkResult : IclCommandResult
        {
            public WorkResult(string sourceCommandGuid) : base(sourceCommandGuid) { }
            public override string Name => WorkName + "-result";
            public override int Version => 1;
            public override int VersionMin => 1;
            public override void ProcessCommandResult(CommandExecutionContext context, int commandVersion) { }
        }

        private class TestCreator : IIclObjectCreator
        {
            /// <summary>
            /// PingResult for the ping's result name, WorkCommand for WorkName, and null for any
            /// other name. CreateService registers this creator under both the result and the
            /// command signature.
            /// </summary>
            public IclObject Create(string name) => name == PingResultName ? new PingResult() : name == WorkName ? new WorkCommand() : null;
        }

        /// <summary>
        /// Static because PingResult has no reference to the test instance. It is shared by every
        /// test in the class, so a test that leaves results behind must drain it, as the
        /// queued-command test does.
        /// </summary>
        private static readonly BlockingCollection<PingResult> Processed = new BlockingCollection<PingResult>();
        /// <summary>
        /// xUnit constructs a new instance for each test, so each test gets a fresh directory and
        /// database.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("icl-tests").FullName;
        private readonly TestDb _db;
        private readonly IclSqlSingletonRepositoryFactory _repositories;
        private readonly Phone _phone;
        /// <summary>
        /// Filled in event order by every service made through CreateService.
        /// </summary>
        private readonly ConcurrentQueue<RemoteDeviceConnectionState> _states = new ConcurrentQueue<RemoteDeviceConnectionState>();
        /// <summary>
        /// The ping requests the phone received, in arrival order.
        /// </summary>
        private readonly BlockingCollection<PhoneObject> _pings = new BlockingCollection<PhoneObject>();

        public CommunicationServiceTests()
        {
            _db = new TestDb(Path.Combine(_dir, "icl.db"));
            _repositories = new IclSqlSingletonRepositoryFactory(_db.Connection);
            // Status 0, so this phone accepts the hello.
            _phone = StartPhone(0);
        }

        public void Dispose()
        {
            _phone.Dispose();
            _db.Dispose();
        }

        /// <summary>
        /// A nonzero refuseHelloStatus is sent as the hello result status, and the phone then stops
        /// the session. The ping handler records the request, then replies with status 0 and
        /// message "pong", using the request's Guid as the source command.
        /// </summary>
        private Phone StartPhone(int refuseHelloStatus)
        {
            var phone = new Phone(new PhoneOptions { RefuseHelloStatus = refuseHelloStatus });
            phone.Handlers[PingName] = (session, request) =>
            {
                _pings.Add((PhoneObject)request);
                session.Send(PhoneObject.Result(PingResultName, ((PhoneObject)request).Guid, 0, "pong"));
            };
            phone.Start();
            return phone;
        }

        private IclCommunicationService CreateService()
        {
            var factory = new IclObjectFactory();
            // Results must be creatable by the service so that PingResult.ProcessCommandResult
            // runs. Commands must be creatable so that a WorkCommand pushed from the phone can run
            // on the PC.
            factory.RegisterObjectCreator(IclCommandResult.ObjectSignatureString, new TestCreator());
            factory.RegisterObjectCreator(IclCommand.ObjectSignatureString, new TestCreator());
            var service = new IclCommunicationService("BeldeRix", 1, 0, "pc-guid", "Test PC", Guid.NewGuid().ToString(), new HelloParameters(),
                new IclObjectXmlSerializer(factory, PropertyValueEncoding.WrapWithCData), _repositories);
            // Subscribed before Start, so the first state change is not missed.
            service.RemoteDeviceConnectionStateChanged += (_, e) => _states.Enqueue(e.RemoteDeviceConnectionState);
            service.Start();
            return service;
        }

        /// <summary>
        /// A network device at the loopback port this phone listens on.
        /// </summary>
        private static RemoteDevice At(Phone phone) => new RemoteDevice(ConnectionType.Network, "127.0.0.1:" + phone.Port);

        [Fact]
        public void PairingRegistersTheDeviceAndDisconnectEndsInDisconnected()
        {
            var service = CreateService();
            var registered = 0;
            service.DeviceRegistered += (_, _) => registered++;

            // The second argument true takes the pairing path, which registers the phone on
            // success.
            var result = service.ConnectDevice(At(_phone), true);

            Assert.Equal(ConnectStatus.Connected, result.ConnectionStatus);
            Assert.Equal(1, registered);
            Assert.Equal(RemoteDeviceConnectionState.Connected, service.ConnectionState);
            Assert.Equal(1, service.ConnectedRemoteDeviceInfo.AppMajorVersion);
            var device = Assert.Single(service.GetRegisteredDevices());
            Assert.Equal(_phone.DeviceGuid, device.DeviceGuid);
            // The connection type is stored by its enum name.
            Assert.Equal("Network", device.ConnectionType);

            service.DisconnectDevice();

            Assert.Equal(RemoteDeviceConnectionState.Disconnected, service.ConnectionState);
            Assert.Null(service.ConnectedRemoteDevice);
            // Exactly these five states in this order: any extra or missing transition fails the
            // test.
            Assert.Equal(new[]
            {
                RemoteDeviceConnectionState.Connecting, RemoteDeviceConnectionState.ConnectionEstablished, RemoteDeviceConnectionState.Connected,
                RemoteDeviceConnectionState.Disconnecting, RemoteDeviceConnectionState.Disconnected
            }, _states.ToArray());
        }

        [Fact]
        public void PlainConnectToAnUnknownDeviceIsNotRegistered()
        {
            var service = CreateService();

            // Without pairing, a device absent from the registry is refused and nothing is stored.
            var result = service.ConnectDevice(At(_phone), false);

            Assert.Equal(ConnectStatus.DeviceNotRegistered, result.ConnectionStatus);
            Assert.Equal(RemoteDeviceConnectionState.FailedToConnect, service.ConnectionState);
            Assert.Empty(service.GetRegisteredDevices());
        }

        [Fact]
        public void ConnectToADisabledDeviceIsBlocked()
        {
            var service = CreateService();
            service.ConnectDevice(At(_phone), true);
            service.DisconnectDevice();
            // The only registered device is the one just paired. Disabling it makes the next plain
            // connect report DeviceBlocked instead of connecting.
            var device = service.GetRegisteredDevices().Single();
            device.Enabled = false;
            service.UpdateRegisteredDevice(device);

            Assert.Equal(ConnectStatus.DeviceBlocked, service.ConnectDevice(At(_phone), false).ConnectionStatus);
        }

        [Fact]
        public void NameGivenToARegisteredDeviceStaysAfterTheNextConnect()
        {
            var service = CreateService();
            service.ConnectDevice(At(_phone), true);
            service.DisconnectDevice();
            var device = service.GetRegisteredDevices().Single();
            device.DeviceName = "Renamed Phone";
            service.UpdateRegisteredDevice(device);

            Assert.Equal(ConnectStatus.Connected, service.ConnectDevice(At(_phone), false).ConnectionStatus);

            // The phone sends its own DeviceName in every hello result, but the stored name set by
            // the user is not replaced by it.
            Assert.Equal("Renamed Phone", service.GetRegisteredDevices().Single().DeviceName);
        }

        /// <summary>
        /// After its options change, the device manager reconnects the connected device by
        /// connecting it again.
        /// </summary>
        [Fact]
        public void ConnectingTheConnectedDeviceAgainReconnectsIt()
        {
            var service = CreateService();
            var device = At(_phone);
            Assert.Equal(ConnectStatus.Connected, service.ConnectDevice(device, true).ConnectionStatus);

            // A RemoteDevice identified only by the address guid of the device already connected,
            // with pairing off.
            var again = service.ConnectDevice(new RemoteDevice(device.DeviceAddressGuid), false);

            Assert.Equal(ConnectStatus.Connected, again.ConnectionStatus);
            service.DisconnectDevice();
        }

        [Fact]
        public void HelloRefusedByThePhoneMapsToItsConnectStatus()
        {
            // This phone answers the hello with status 502. The using block disposes it, while
            // _phone is still disposed by Dispose.
            using (var refusing = StartPhone(502))
            {
                var service = CreateService();

                var result = service.ConnectDevice(At(refusing), true);

                // The service maps hello status 502 to DevicePairRequestRejected, and the device
                // stays unregistered.
                Assert.Equal(ConnectStatus.DevicePairRequestRejected, result.ConnectionStatus);
                Assert.Empty(service.GetRegisteredDevices());
            }
        }

        [Fact]
        public void CommandReachesThePhoneAndItsResultIsProcessed()
        {
            var service = CreateService();
            service.ConnectDevice(At(_phone), true);
            var ping = new PingCommand();

            service.EnqueueOutputCommand(ping);

            // Trace: the service sends the ping, and the phone's handler records it in _pings and
            // replies with "pong". TestCreator turns that reply into a PingResult, whose
            // processing adds it to Processed with the ping's Guid as its source.
            Assert.True(_pings.TryTake(out var received, 5000));
            Assert.Equal(ping.Guid, received.Guid);
            Assert.True(Processed.TryTake(out var result, 5000));
            Assert.Equal(ping.Guid, result.SourceCommandGuid);
            Assert.Equal("pong", result.Message);
            service.DisconnectDevice();
        }

        [Fact]
        public void QueuedCommandIsDroppedOnlyWhenALaterOneZapsIt()
        {
            var service = CreateService();
            // Three pings of one type. Only the third zaps, and at most one duplicate, so of the
            // two queued before it only pings[0] is dropped.
            var pings = new[] { new PingCommand(), new PingCommand(), new PingCommand { Behaviour = MultiInstanceBehaviour.ZapAtMostOneDuplicate } };
            // Queued before the writer starts, so all three wait in the queue together.
            service.RemoteDeviceConnectionStateChanged += (_, e) =>
            {
                if (e.RemoteDeviceConnectionState == RemoteDeviceConnectionState.Connected)
                {
                    Array.ForEach(pings, service.EnqueueOutputCommand);
                }
            };

            service.ConnectDevice(At(_phone), true);

            Assert.True(_pings.TryTake(out var first, 5000));
            Assert.True(_pings.TryTake(out var second, 5000));
            // The phone receives pings[1] and then pings[2], in queue order.
            Assert.Equal(new[] { pings[1].Guid, pings[2].Guid }, new[] { first.Guid, second.Guid });
            // No third ping arrives within 300 ms, confirming pings[0] was dropped rather than
            // delayed.
            Assert.False(_pings.TryTake(out _, 300));
            service.DisconnectDevice();
            // Drains the two PingResults this test produced, so a later test's TryTake cannot pick
            // them up.
            while (Processed.TryTake(out _)) { }
        }

        [Fact]
        public void CommandFromThePhoneRunsOnThePcAndASecondWhileItRunsIsRefused()
        {
            var replies = new BlockingCollection<IclObject>();
            // These handlers exist only on this test's phone instance. They collect both the work
            // result and the service's simple results.
            _phone.Handlers[WorkName + "-result"] = (_, reply) => replies.Add(reply);
            _phone.Handlers[IclCommandSimpleResult.CommandResultNameString] = (_, reply) => replies.Add(reply);
            var service = CreateService();
            service.ConnectDevice(At(_phone), true);
            var first = PhoneObject.Command(WorkName);
            var second = PhoneObject.Command(WorkName);

            // The first push starts WorkCommand, which blocks on Gate. The second push arrives
            // while it runs and is answered at once with a refusal.
            _phone.Push(first);
            _phone.Push(second);

            Assert.True(replies.TryTake(out var refused, 5000));
            Assert.Equal(IclCommandSimpleResult.StatusCodeCommandAlreadyRunning, ((IclCommandSimpleResult)refused).StatusCode);
            // The refusal names the second command as its source, and it comes before any work
            // result because the first command is still held by Gate.
            Assert.Equal(second.Guid, ((IclCommandSimpleResult)refused).SourceCommandGuid);
            // Releasing Gate lets the first command return its WorkResult.
            WorkCommand.Gate.Release();
            Assert.True(replies.TryTake(out var done, 5000));
            // The phone cannot create WorkResult, so the reply stays a PhoneObject and its source
            // Guid is read as a property.
            Assert.Equal(first.Guid, ((PhoneObject)done).Properties.GetPropertyValueAsString("SourceCommandGuid"));
            service.DisconnectDevice();
        }

        [Theory]
        [InlineData(ConnectionType.Bluetooth, "BELBEVO_BLUETOOTH_DEVICES", "00:11:22:33:44:55", "001122334455")]
        [InlineData(ConnectionType.UsbAdb, "BELBEVO_ADB_DEVICES", "R58M12345", "R58M12345")]
        public void ConnectThroughTheTransportStandInReachesConnected(ConnectionType type, string variable, string address, string key)
        {
            // Entries take the form key=model@host:port, so both transports reach this test's
            // phone. For Bluetooth the key is the address without colons, as in the inline data.
            Environment.SetEnvironmentVariable(variable, key + "=Phone@127.0.0.1:" + _phone.Port);
            try
            {
                var service = CreateService();

                var result = service.ConnectDevice(new RemoteDevice(type, address), true);

                Assert.Equal(ConnectStatus.Connected, result.ConnectionStatus);
                // The stored connection type code records which transport was used, not Network.
                Assert.Equal(type.ToConnectionTypeCode(), service.GetRegisteredDevices().Single().ConnectionTypeCode);
                service.DisconnectDevice();
            }
            finally
            {
                // Clears the variable so no other test sees these devices.
                Environment.SetEnvironmentVariable(variable, null);
            }
        }

        [Fact]
        public void DisconnectWhileThePhoneHasNotAnsweredCancelsTheConnect()
        {
            // A peer that accepts and never answers the handshake: the connecting page's cancel
            // (DisconnectDevice) must end the connect at once, not after the handshake timeout.
            var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            silent.Start();
            var service = CreateService();
            var connect = System.Threading.Tasks.Task.Run(() => service.ConnectDevice(
                new RemoteDevice(ConnectionType.Network, "127.0.0.1:" + ((System.Net.IPEndPoint)silent.LocalEndpoint).Port), true));
            // Accepting completes the TCP connect, but nothing is ever written, so the service
            // waits in its handshake.
            using (silent.AcceptTcpClient())
            {
                // Waits up to 5 s for the service to reach ConnectionEstablished, then cancels
                // from another thread. The result of SpinUntil is not checked.
                SpinWait.SpinUntil(() => service.ConnectionState == RemoteDeviceConnectionState.ConnectionEstablished, 5000);
                service.DisconnectDevice();

                // The connect must return within 5 s after the disconnect, and report
                // FailedToConnect.
                Assert.True(connect.Wait(5000));
                Assert.Equal(ConnectStatus.FailedToConnect, connect.Result.ConnectionStatus);
            }
            silent.Stop();
        }

        [Fact]
        public void CommandStoredForOfflineDeliveryIsSentAtTheNextConnectAndConfirmed()
        {
            var factory = new IclObjectFactory();
            factory.RegisterObjectCreator(IclCommandResult.ObjectSignatureString, new TestCreator());
            // Unlike CreateService, this builds a CommunicationService whose factory creates only
            // results, and it subscribes no state handler.
            var service = new CommunicationService("BeldeRix", 1, 0, "pc-guid", "Test PC", Guid.NewGuid().ToString(), new HelloParameters(),
                new IclObjectXmlSerializer(factory, PropertyValueEncoding.WrapWithCData), _repositories);
            service.Start();
            service.ConnectDevice(At(_phone), true);
            // The registered id is kept so that the output command row for this device can be
            // looked up later.
            var deviceId = service.ConnectedRemoteDeviceInfo.RegisteredDeviceId;
            service.DisconnectDevice();
            var ping = new PingCommand();

            service.EnqueueOutputCommandObject(ping, 100, OutputCommandDeliveryMethod.ConnectedDeviceOfflineDelivery);
            // While disconnected the ping is only stored: the phone sees nothing within 200 ms.
            Assert.False(_pings.TryTake(out _, 200));
            service.ConnectDevice(At(_phone), false);

            // Reconnecting without pairing sends the stored ping, and its "pong" result is
            // processed.
            Assert.True(_pings.TryTake(out var received, 5000));
            Assert.Equal(ping.Guid, received.Guid);
            Assert.True(Processed.TryTake(out _, 5000));
            service.DisconnectDevice();
            var row = _repositories.RegisteredDeviceOutputCommandsRepository.GetByRegisteredDeviceIdAndObjectGuid(deviceId, ping.Guid);
            // After delivery, the row holds the send date, the confirmation date and the result's
            // message "pong".
            Assert.NotNull(row.SentDate);
            Assert.NotNull(row.ConfirmedDate);
            Assert.Equal("pong", row.ConfirmationStatusMessage);
            service.ConnectDevice(At(_phone), false);
            // A confirmed command is not sent again at the next connect.
            Assert.False(_pings.TryTake(out _, 500));
            service.Stop();
        }
    }
}
