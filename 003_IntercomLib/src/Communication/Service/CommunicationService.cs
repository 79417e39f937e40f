/*
 * Connects this application to one remote device at a time over Bluetooth, network or USB,
 * authenticates it and runs the session. ConnectDevice takes the connect lock, writes a signature
 * line and reads a ready status, exchanges hello objects, records the device in the registered
 * devices repository and then starts a reader thread and a writer thread. The reader runs received
 * commands as tasks and applies received results; the writer first sends objects stored for the
 * device, then the output queue, sending empty keep-alive blocks when idle. Objects for offline or
 * all-device delivery are also stored in the repository and marked sent or confirmed as the
 * session proceeds. A failure in either thread ends the session through EndSession.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using IntercomLib.Communication.Bluetooth;
using IntercomLib.Communication.IO;
using IntercomLib.Communication.Network;
using IntercomLib.Communication.Usb;
using IntercomLib.Data.Entity;
using IntercomLib.Data.Repository.Constants;
using IntercomLib.Data.Repository.Interfaces;
using IntercomLib.Objects;
using IntercomLib.Objects.Commands;
using IntercomLib.Objects.Commands.Icl;
using IntercomLib.Objects.Data;
using IntercomLib.Objects.Serialization;
using IntercomLib.Threading;
using LogLib;

namespace IntercomLib.Communication.Service
{
    /// <summary>
    /// Connects to a device over one of the transports, runs the signature handshake and the hello
    /// exchange, keeps the registered devices, and runs the session: a reader that executes the
    /// received commands and processes the received results, and a writer that sends the output
    /// queue. One device is connected at a time.
    /// </summary>
    public class CommunicationService
    {
        private const string Tag = "ICL:ComSrv";
        /// <summary>
        /// Read timeout in milliseconds used only during the signature and hello exchange;
        /// afterwards reads block without limit.
        /// </summary>
        private const int HandshakeTimeoutMs = 15000;
        /// <summary>
        /// Upper limit in bytes on what the signature exchange may read, enforced by the
        /// BoundedStream in ExchangeSignature.
        /// </summary>
        private const int HandshakeMaxBytes = 4096;
        /// <summary>
        /// How long the writer waits for a queued object before it sends an empty keep-alive block,
        /// if keep-alive is enabled.
        /// </summary>
        private const int KeepAliveIdleMs = 30000;
        /// <summary>
        /// Number of stored rows fetched per repository query when sending stored objects at
        /// connect.
        /// </summary>
        private const int StoredObjectsPageSize = 50;

        private readonly string _signatureApplicationName;
        private readonly int _appMajorVersion;
        private readonly int _appMinorVersion;
        private readonly string _deviceGuid;
        private readonly string _deviceName;
        private readonly string _bluetoothServiceClassId;
        private readonly HelloParameters _helloParameters;
        private readonly IIclObjectSerializer _serializer;
        private readonly IIclRepositoryFactory _repositoryFactory;

        /// <summary>
        /// Serializes Start, Stop, ConnectDevice and EndSession, so a connect and a session
        /// teardown never run at the same time.
        /// </summary>
        private readonly object _connectLock = new object();

        /// <summary>
        /// The writer (sent) and the reader (confirmed) update the same stored row; each reads
        /// it fresh under this lock, so neither overwrites the other's fields.
        /// </summary>
        private readonly object _outputRowLock = new object();
        /// <summary>
        /// Null when the service is not started; ConnectDevice then fails at once.
        /// </summary>
        private Dictionary<ConnectionType, CommunicationServerBase> _servers;
        /// <summary>
        /// The current session, or null when no device is connected; DisconnectDevice and
        /// EnqueueOutputCommandObject read it once into a local.
        /// </summary>
        private Session _session;
        /// <summary>The link of a connection still in its handshake; DisconnectDevice closes it.</summary>
        private volatile ConnectedRemoteDevice _connectingLink;
        /// <summary>
        /// Volatile because it is set by callers and read by the writer thread between queue waits.
        /// </summary>
        private volatile bool _keepAliveEnabled;

        public event EventHandler<DeviceRegistrationChangedEventArgs> OnDeviceRegistered;
        public event EventHandler<DeviceRegistrationChangedEventArgs> OnDeviceUnregistered;
        public event EventHandler<RemoteDeviceConnectionStateChangedEventArgs> OnRemoteDeviceConnectionStateChanged;

        public CommunicationService(string signatureApplicationName, int appMajorVersion, int appMinorVersion,
            string deviceGuid, string deviceName, string bluetoothServiceClassId, HelloParameters helloParameters,
            IIclObjectSerializer iclObjectSerializer, IIclRepositoryFactory iclRepositoryFactory)
        {
            _signatureApplicationName = signatureApplicationName;
            _appMajorVersion = appMajorVersion;
            _appMinorVersion = appMinorVersion;
            _deviceGuid = deviceGuid;
            _deviceName = deviceName;
            _bluetoothServiceClassId = bluetoothServiceClassId;
            // A null parameter set is replaced by a default one, so the hello always carries
            // parameters.
            _helloParameters = helloParameters ?? new HelloParameters();
            _serializer = iclObjectSerializer;
            _repositoryFactory = iclRepositoryFactory;
        }

        public RemoteDeviceConnectionState ConnectionState { get; private set; } = RemoteDeviceConnectionState.Disconnected;
        public RemoteDevice ConnectingRemoteDevice { get; private set; }
        public RemoteDevice ConnectedRemoteDevice { get; private set; }
        public ConnectedRemoteDeviceInfo ConnectedRemoteDeviceInfo { get; private set; }

        public void Start()
        {
            lock (_connectLock)
            {
                // One queue is shared by all three servers and passed to each of them.
                var connectionQueue = new BlockingCollection<ConnectedRemoteDevice>();
                var servers = new CommunicationServerBase[]
                {
                    new BluetoothCommunicationServer(connectionQueue, _bluetoothServiceClassId),
                    new NetworkCommunicationServer(connectionQueue),
                    new UsbCommunicationServer(connectionQueue)
                };
                // Keyed by each server's connection type, which ConnectDevice uses to pick the
                // server for a device's address; ToDictionary throws if two servers report the
                // same type.
                _servers = servers.ToDictionary(x => x.ConnectionType);
                foreach (var server in servers)
                {
                    // Each server is initialized and then started, in that order.
                    server.Init();
                    server.Start();
                }
            }
        }

        public void Stop()
        {
            // Runs before the lock is taken; it ends the session or closes a link still in its
            // handshake.
            DisconnectDevice();
            lock (_connectLock)
            {
                // Stop on a service that was never started, or was stopped already, does nothing.
                if (_servers == null)
                {
                    return;
                }
                foreach (var server in _servers.Values)
                {
                    server.Stop();
                }
                // Set to null so a later ConnectDevice reports that the service is not started.
                _servers = null;
            }
        }

        public void SetKeepAliveEnabled(bool isEnabled)
        {
            _keepAliveEnabled = isEnabled;
        }

        /// <summary>
        /// Never throws: any failure comes back as a result with its status and message, and what
        /// was opened is closed again.
        /// </summary>
        public ConnectDeviceResult ConnectDevice(RemoteDevice remoteDevice, bool pairRequest)
        {
            lock (_connectLock)
            {
                if (_servers == null)
                {
                    return new ConnectDeviceResult(ConnectStatus.FailedToConnect, "The communication service is not started.");
                }
                // A connected device is disconnected first: the device manager reconnects a device
                // (after its options change) and switches devices through this call.
                DisconnectDevice();

                // Set before the Connecting event so handlers can read which device is being
                // connected.
                ConnectingRemoteDevice = remoteDevice;
                SetState(RemoteDeviceConnectionState.Connecting, remoteDevice, null, null);
                // Stays null until the server reports Connected, so the catch only closes a link
                // that was really opened.
                ConnectedRemoteDevice link = null;
                try
                {
                    var address = remoteDevice.DeviceAddressGuid;
                    // A device whose connection type has no server fails as FailedToConnect.
                    if (!_servers.TryGetValue(address.ConnectionType, out var server))
                    {
                        throw new ConnectDeviceException(ConnectStatus.FailedToConnect, "No server for connection type " + address.ConnectionType);
                    }
                    var connectResult = server.ConnectDevice(address.DeviceAddress);
                    if (connectResult.ConnectionStatus != ConnectStatus.Connected)
                    {
                        throw new ConnectDeviceException(connectResult.ConnectionStatus, connectResult.StatusMessage);
                    }
                    link = connectResult.ConnectedRemoteDevice;
                    // Published so DisconnectDevice, which takes no lock, can close this link from
                    // another thread while the handshake blocks here.
                    _connectingLink = link;
                    SetState(RemoteDeviceConnectionState.ConnectionEstablished, remoteDevice, null, null);

                    var dataStream = link.DataStream;
                    // The timeout bounds the handshake only on streams that support it; on others
                    // a silent peer can block until the link is closed.
                    if (dataStream.CanTimeout)
                    {
                        dataStream.ReadTimeout = HandshakeTimeoutMs;
                    }
                    // The signature line must be exchanged before the hello, which goes through
                    // the session's own reader and writer.
                    ExchangeSignature(dataStream);
                    var session = new Session(link, remoteDevice);
                    var helloResult = ExchangeHello(session, pairRequest);
                    if (dataStream.CanTimeout)
                    {
                        // Restored so the reader thread can wait indefinitely between objects once
                        // the session runs.
                        dataStream.ReadTimeout = Timeout.Infinite;
                    }

                    // Can still throw, for example when an unknown device connects without a pair
                    // request; the catch then closes the link after the hello succeeded.
                    var deviceEntity = RegisterDevice(remoteDevice, helloResult, pairRequest);
                    remoteDevice.DeviceName = deviceEntity.DeviceName;
                    link.RemoteDevice.DeviceName = deviceEntity.DeviceName;
                    // Uses the repository id of the device and the versions and parameters it
                    // reported in its hello.
                    session.Info = new ConnectedRemoteDeviceInfo(deviceEntity.Id, helloResult.AppMajorVersion,
                        helloResult.AppMinorVersion, helloResult.ProtocolVersion, helloResult.HelloParameters);
                    session.Context = new CommandExecutionContext(session.OutputQueue, session.Info);
                    session.Threads.AddThread(new Thread(() => ReaderLoop(session)) { IsBackground = true, Name = "ICL reader" });
                    session.Threads.AddThread(new Thread(() => WriterLoop(session)) { IsBackground = true, Name = "ICL writer" });

                    // The session, properties and Connected state are set before the threads
                    // start, so a reader failure that calls EndSession at once finds this session
                    // as current.
                    _session = session;
                    ConnectedRemoteDevice = remoteDevice;
                    ConnectedRemoteDeviceInfo = session.Info;
                    ConnectingRemoteDevice = null;
                    SetState(RemoteDeviceConnectionState.Connected, remoteDevice, session.Info, null);
                    session.Threads.StartAll();
                    return new ConnectDeviceResult(ConnectStatus.Connected, link);
                }
                catch (Exception e)
                {
                    // A ConnectDeviceException keeps its status, such as DeviceBlocked from
                    // RegisterDevice; any other exception, such as an IOException while reading,
                    // is reported as FailedToConnect.
                    var status = (e as ConnectDeviceException)?.ConnectStatus ?? ConnectStatus.FailedToConnect;
                    Log.E(Tag, "Connecting " + remoteDevice.DeviceAddressGuid + " failed (" + status + "): " + e.Message);
                    try
                    {
                        // A failure to close is only logged, so the method still returns a result.
                        link?.Close();
                    }
                    catch (Exception closeException)
                    {
                        Log.W(Tag, closeException.Message);
                    }
                    ConnectingRemoteDevice = null;
                    SetState(RemoteDeviceConnectionState.FailedToConnect, remoteDevice, null, e.Message);
                    return new ConnectDeviceResult(status, e.Message);
                }
                finally
                {
                    // Cleared on both outcomes: after success the session owns the link and
                    // DisconnectDevice closes it through EndSession.
                    _connectingLink = null;
                }
            }
        }

        /// <summary>
        /// Ends the session, or cancels a connection still in its handshake (the connecting page's
        /// cancel): closing its link ends the connect as failed.
        /// </summary>
        public void DisconnectDevice()
        {
            // Read once without locking; while ConnectDevice holds the lock during a handshake the
            // session is null and the connecting link is closed instead, which makes the handshake
            // read fail.
            var session = _session;
            if (session != null)
            {
                EndSession(session, null);
            }
            else
            {
                _connectingLink?.Close();
            }
        }

        public void UnregisterDevice(RemoteDevice remoteDevice)
        {
            var repository = _repositoryFactory.RegisteredDevicesRepository;
            var address = remoteDevice.DeviceAddressGuid;
            // Looked up by connection type code and address, not by guid.
            var deviceEntity = repository.GetRegisteredDeviceByDeviceAddress(address.ConnectionType.ToConnectionTypeCode(), address.DeviceAddress);
            if (deviceEntity == null)
            {
                // A device that is not registered is ignored and no event is raised.
                return;
            }
            repository.Remove(deviceEntity);
            OnDeviceUnregistered?.Invoke(this, new DeviceRegistrationChangedEventArgs(remoteDevice));
        }

        /// <summary>
        /// Online delivery sends the object only while a device is connected. Offline delivery
        /// stores it for the connected device, or else the last used one, and all-devices delivery
        /// for every enabled registered device; stored objects are sent at the device's next
        /// connect.
        /// </summary>
        public void EnqueueOutputCommandObject(IclCommandObject commandObject, int priority,
            OutputCommandDeliveryMethod deliveryMethod = OutputCommandDeliveryMethod.ConnectedDeviceOnlineDelivery)
        {
            var session = _session;
            // Offline and all-devices objects are stored first, even when a device is connected,
            // so they survive a disconnect before the writer sends them.
            if (deliveryMethod != OutputCommandDeliveryMethod.ConnectedDeviceOnlineDelivery)
            {
                // With no session the connected id is null, so StoreOutputCommandObject returns
                // null and the method returns here after storing; the last line is only reached
                // with a session.
                var row = StoreOutputCommandObject(commandObject, Serialize(commandObject), deliveryMethod, priority, session?.Info.RegisteredDeviceId);
                if (row == null)
                {
                    return;
                }
            }
            else if (session == null)
            {
                Log.W(Tag, "No device connected, " + commandObject.Name + " is dropped.");
                return;
            }
            // Stored objects are queued as well; the writer later finds their stored row by guid
            // and marks it sent.
            session.Context.EnqueueOutputCommandObject(commandObject, deliveryMethod, priority);
        }

        private void SetState(RemoteDeviceConnectionState state, RemoteDevice remoteDevice, ConnectedRemoteDeviceInfo info, string message)
        {
            // The event is raised synchronously on the calling thread, which may be the caller of
            // ConnectDevice or a pool thread running EndSession.
            ConnectionState = state;
            Log.D(Tag, () => "Connection state " + state + (message == null ? "" : ": " + message));
            OnRemoteDeviceConnectionStateChanged?.Invoke(this, new RemoteDeviceConnectionStateChangedEventArgs(remoteDevice, info, state, message));
        }

        private void ExchangeSignature(Stream dataStream)
        {
            // The handshake reads through a bounded stream, so a peer that is not ICL cannot make
            // the line grow without limit. The device sends nothing more until the hello, so no
            // later byte is read into this reader's buffer.
            var handshake = new IclStreamReaderWriter(new BoundedStream(dataStream, HandshakeMaxBytes, false));
            // The signature line carries the application name and the protocol version.
            handshake.WriteLine(string.Format(IntercomlibConstants.IclSignatureStringTemplate, _signatureApplicationName, IntercomlibConstants.IclProtocolVersion));
            var statusLine = handshake.ReadLine();
            if (statusLine == null)
            {
                throw new ConnectDeviceException(ConnectStatus.FailedToConnect, "The connection closed during the handshake.");
            }
            // The reply must start with the ready status code followed by a space; any other line,
            // such as an error status, refuses the connection and is quoted in the message.
            if (!statusLine.StartsWith(IntercomLib.IntercomlibConstants.StatusCodeReady + " "))
            {
                throw new ConnectDeviceException(ConnectStatus.FailedToConnect, "The device refused the connection: " + statusLine);
            }
            var communicationParams = new CommunicationParams(IntercomlibConstants.IclProtocolVersion)
            {
                CommunicationType = CommunicationType.Envelope,
                CompressionType = CompressionType.None
            };
            Log.D(Tag, () => "Handshake done: " + statusLine + ", " + communicationParams.ToLogString());
        }

        private HelloCommandResult ExchangeHello(Session session, bool pairRequest)
        {
            var hello = new HelloCommand(_deviceGuid, _deviceName, _appMajorVersion, _appMinorVersion,
                IntercomlibConstants.IclProtocolVersion, _helloParameters, pairRequest);
            // The hello goes through the session's data block framing, unlike the signature line.
            session.Stream.WriteDataBlock(Serialize(hello), true);
            // Anything other than a hello result, including a rejected object, counts as no
            // answer; ReadObject skips keep-alive blocks while waiting.
            var helloResult = ReadObject(session)?.IclObject as HelloCommandResult;
            if (helloResult == null)
            {
                throw new ConnectDeviceException(ConnectStatus.FailedToConnect, "The device did not answer the hello.");
            }
            // A non-OK status is mapped to a connect status, so the caller can tell an
            // unregistered or blocked device from a rejected pairing.
            if (helloResult.StatusCode != IclCommandResult.StatusCodeOk)
            {
                throw new ConnectDeviceException(ToConnectStatus(helloResult.StatusCode),
                    "The device refused the hello (" + helloResult.StatusCode + "): " + helloResult.Message);
            }
            return helloResult;
        }

        private static ConnectStatus ToConnectStatus(int helloStatusCode)
        {
            // Rejected, timed-out and unavailable pairing all map to DevicePairRequestRejected;
            // unknown codes map to FailedToConnect.
            switch (helloStatusCode)
            {
                case HelloCommandResult.StatusCodeNotRegistered:
                    return ConnectStatus.DeviceNotRegistered;
                case HelloCommandResult.StatusCodeDeviceBlocked:
                    return ConnectStatus.DeviceBlocked;
                case HelloCommandResult.StatusCodePairRequestRejected:
                case HelloCommandResult.StatusCodePairRequestTimedOut:
                case HelloCommandResult.StatusCodePairRequestNotAvailable:
                    return ConnectStatus.DevicePairRequestRejected;
                default:
                    return ConnectStatus.FailedToConnect;
            }
        }

        private RegisteredDeviceEntity RegisterDevice(RemoteDevice remoteDevice, HelloCommandResult helloResult, bool pairRequest)
        {
            var repository = _repositoryFactory.RegisteredDevicesRepository;
            var address = remoteDevice.DeviceAddressGuid;
            // Matched by the guid the device sent in its hello, so a known device is found again
            // at a new address or over another transport.
            var deviceEntity = repository.GetRegisteredDeviceByGuid(helloResult.DeviceGuid);
            var isNew = deviceEntity == null;
            if (isNew)
            {
                // An unknown device is only added when the connect was a pair request.
                if (!pairRequest)
                {
                    throw new ConnectDeviceException(ConnectStatus.DeviceNotRegistered, "The device is not registered; pair it first.");
                }
                deviceEntity = new RegisteredDeviceEntity { DeviceGuid = helloResult.DeviceGuid, RegisteredDate = DateTime.Now, Enabled = true };
                // The name comes from the hello; if that is empty, from the remote device; if that
                // is null too, the address is used.
                deviceEntity.DeviceName = string.IsNullOrEmpty(helloResult.DeviceName) ? remoteDevice.DeviceName ?? address.DeviceAddress : helloResult.DeviceName;
            }
            else if (!deviceEntity.Enabled)
            {
                throw new ConnectDeviceException(ConnectStatus.DeviceBlocked, "The device is blocked.");
            }

            // Last used date, address, connection type and reported version are refreshed on every
            // connect, for new and known devices alike.
            deviceEntity.LastUsedDate = DateTime.Now;
            deviceEntity.DeviceAddress = address.DeviceAddress;
            deviceEntity.ConnectionTypeId = _repositoryFactory.ConnectionTypesRepository
                .GetConnectionTypeByConnectionTypeCode(address.ConnectionType.ToConnectionTypeCode()).Id;
            deviceEntity.VersionReportedMajor = helloResult.AppMajorVersion;
            deviceEntity.VersionReportedMinor = helloResult.AppMinorVersion;
            if (!isNew)
            {
                repository.Update(deviceEntity);
                return deviceEntity;
            }
            // Add returns the new id, stored on the entity because the session info and stored
            // objects use it.
            deviceEntity.Id = repository.Add(deviceEntity);
            OnDeviceRegistered?.Invoke(this, new DeviceRegistrationChangedEventArgs(remoteDevice));
            return deviceEntity;
        }

        private void EndSession(Session session, string interruptionMessage)
        {
            lock (_connectLock)
            {
                // Only the current session is ended; a second call for the same session, from the
                // other thread or from DisconnectDevice, returns here.
                if (_session != session)
                {
                    return;
                }
                if (interruptionMessage != null)
                {
                    // An interruption reports ConnectionInterrupted before Disconnecting; a
                    // requested disconnect skips it.
                    SetState(RemoteDeviceConnectionState.ConnectionInterrupted, session.RemoteDevice, session.Info, interruptionMessage);
                }
                SetState(RemoteDeviceConnectionState.Disconnecting, session.RemoteDevice, session.Info, null);
                // Cancelled before the link is closed, so the reader and writer see cancellation
                // when their reads and writes fail and do not start another EndSession.
                session.Cancellation.Cancel();
                // Running commands are cancelled under their list's lock, which ExecuteCommand and
                // OnCommandFinished also take.
                lock (session.RunningCommands)
                {
                    foreach (var item in session.RunningCommands)
                    {
                        (item.Command as IclCommand)?.CancelCommandExecution();
                        item.CommandCancellableTask.CancelTask();
                    }
                    session.RunningCommands.Clear();
                }
                try
                {
                    // Closing the link unblocks a reader waiting for data.
                    session.Link.Close();
                }
                catch (Exception e)
                {
                    Log.W(Tag, "Closing the link failed: " + e.Message);
                }
                // Interrupts the threads and waits for them up to 3000 ms, so a stuck thread
                // delays the teardown by at most that long.
                session.Threads.InterruptAll();
                session.Threads.WaitAll(3000);
                session.Threads.Clear();

                _session = null;
                ConnectedRemoteDevice = null;
                ConnectedRemoteDeviceInfo = null;
                // The Disconnected event carries the interruption message, which is null for a
                // requested disconnect.
                SetState(RemoteDeviceConnectionState.Disconnected, session.RemoteDevice, null, interruptionMessage);
            }
        }

        private byte[] Serialize(IclObject iclObject)
        {
            using (var stream = new MemoryStream())
            {
                _serializer.Serialize(iclObject, stream);
                // The whole serialized object is returned as one byte array, the payload of one
                // data block.
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads the next object; an empty block is a keep-alive and is skipped. Null means the
        /// serializer rejected the object.
        /// </summary>
        private DeserializedIclObject ReadObject(Session session)
        {
            while (true)
            {
                var block = session.Stream.ReadDataBlock();
                if (block.Length > 0)
                {
                    // The block is handed to the serializer, which may throw DeserializeException
                    // or return null.
                    return _serializer.Deserialize(new MemoryStream(block));
                }
            }
        }

        private void ReaderLoop(Session session)
        {
            try
            {
                // The loop runs until the session is cancelled or a read throws.
                while (!session.Cancellation.IsCancellationRequested)
                {
                    DeserializedIclObject received;
                    try
                    {
                        received = ReadObject(session);
                    }
                    catch (DeserializeException e)
                    {
                        // A block that cannot be deserialized is skipped and reading goes on.
                        Log.W(Tag, "Received object dropped: " + e.Message);
                        continue;
                    }
                    switch (received?.IclObject)
                    {
                        case null:
                            Log.W(Tag, "Received object rejected.");
                            break;
                        case IclCommand command:
                            // ExecuteCommand starts the command as a task and returns, so the
                            // reader keeps reading while commands run.
                            ExecuteCommand(session, command, received.Version);
                            break;
                        case IclCommandResult result:
                            ProcessCommandResult(session, result, received.Version);
                            break;
                        default:
                            Log.W(Tag, "Unexpected object received: " + received.IclObject.Name);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions raised after cancellation come from the teardown and are ignored.
                if (!session.Cancellation.IsCancellationRequested)
                {
                    Log.W(Tag, "Connection interrupted: " + e.Message);
                    // Run on another thread because EndSession waits for the session threads, this
                    // reader among them.
                    Task.Run(() => EndSession(session, e.Message));
                }
            }
        }

        private void ExecuteCommand(Session session, IclCommand command, int commandVersion)
        {
            // A command that cannot run here is answered at once with a failed result.
            if (!command.IsExecutableOnThisPlatform)
            {
                session.Context.EnqueueOutputCommandObject(new IclCommandSimpleResult(command.Guid, IclCommandResult.StatusCodeFailed,
                    "Command " + command.Name + " is not executable on this platform."));
                return;
            }

            var cancellationTokenSource = new CancellationTokenSource();
            // Created without starting it; it starts only after the multi-instance rules below
            // have been applied.
            var task = new Task<CommandExecutionWrapperResult>(
                () => new CommandExecutionWrapper(command, session.Context, commandVersion).Execute(), cancellationTokenSource.Token);
            var cancellableTask = new CancellableTask(task, cancellationTokenSource);
            Task previousTask = null;
            lock (session.RunningCommands)
            {
                switch (ToExecutionBehaviour(command.MultiInstanceBehaviour))
                {
                    case MultiInstanceBehaviour.ReportAlreadyRunning:
                        // A second command of the same kind is answered with an already-running
                        // result and is never added or started.
                        if (session.RunningCommands.GetIsSameCommandAlreadyRunning(command))
                        {
                            session.Context.EnqueueOutputCommandObject(new IclCommandSimpleResult(command.Guid,
                                IclCommandSimpleResult.StatusCodeCommandAlreadyRunning, "Command " + command.Name + " is already running."));
                            return;
                        }
                        break;
                    case MultiInstanceBehaviour.CancelPreviouslyRunning:
                        // Earlier same-name commands are cancelled but stay in the list until
                        // their own completion removes them.
                        foreach (var item in session.RunningCommands.Where(x => x.Command.Name == command.Name))
                        {
                            (item.Command as IclCommand)?.CancelCommandExecution();
                            item.CommandCancellableTask.CancelTask();
                        }
                        break;
                    case MultiInstanceBehaviour.SerialExecution:
                        // The last running command of the same name becomes the one this command
                        // waits for.
                        previousTask = session.RunningCommands.LastOrDefault(x => x.Command.Name == command.Name)?.CommandCancellableTask.Task;
                        break;
                }
                // Added under the same lock as the checks above, so two commands arriving together
                // cannot both pass the already-running check.
                session.RunningCommands.Add(command, cancellableTask);
            }

            // The completion handler is attached before any start, so it sees every outcome of
            // this task.
            task.ContinueWith(finished => OnCommandFinished(session, command, finished));
            if (previousTask == null)
            {
                cancellableTask.StartTask();
                return;
            }
            // A serial command waits for the previous one to end in any way and starts only if it
            // was not cancelled while waiting.
            previousTask.ContinueWith(_ =>
            {
                if (!task.IsCanceled)
                {
                    cancellableTask.StartTask();
                }
            });
        }

        /// <summary>
        /// Queue runs serially, Single reports "already running", the replacing and zapping kinds
        /// cancel the running one, the rest run in parallel.
        /// </summary>
        private static MultiInstanceBehaviour ToExecutionBehaviour(MultiInstanceBehaviour behaviour)
        {
            // Values that are already execution kinds, or not listed here, are returned unchanged.
            switch (behaviour)
            {
                case MultiInstanceBehaviour.Queue:
                    return MultiInstanceBehaviour.SerialExecution;
                case MultiInstanceBehaviour.Single:
                    return MultiInstanceBehaviour.ReportAlreadyRunning;
                case MultiInstanceBehaviour.Replace:
                case MultiInstanceBehaviour.KeepLast:
                case MultiInstanceBehaviour.KeepLastAndWaitForResult:
                case MultiInstanceBehaviour.ZapMatchingProperties:
                case MultiInstanceBehaviour.ZapAtMostOneDuplicate:
                case MultiInstanceBehaviour.ZapAllDuplicates:
                    return MultiInstanceBehaviour.CancelPreviouslyRunning;
                case MultiInstanceBehaviour.AlwaysAllowMulti:
                case MultiInstanceBehaviour.ZapNone:
                    return MultiInstanceBehaviour.ParallelExecution;
                default:
                    return behaviour;
            }
        }

        private void OnCommandFinished(Session session, IclCommand command, Task<CommandExecutionWrapperResult> finished)
        {
            lock (session.RunningCommands)
            {
                session.RunningCommands.Remove(command);
            }
            // Once the session is cancelled no result is sent, as the link is closing.
            if (session.Cancellation.IsCancellationRequested)
            {
                return;
            }
            // A cancelled command still answers the device, with a failed result saying so.
            if (finished.IsCanceled)
            {
                session.Context.EnqueueOutputCommandObject(new IclCommandSimpleResult(command.Guid, IclCommandResult.StatusCodeFailed, "Command cancelled."));
            }
            else if (finished.Result.Result == CommandExecutionResult.Failed)
            {
                // The failure message comes from the wrapper's exception and may be null.
                session.Context.EnqueueOutputCommandObject(new IclCommandSimpleResult(command.Guid, IclCommandResult.StatusCodeFailed, finished.Result.Exception?.Message));
            }
            else if (finished.Result.IclCommandResult != null)
            {
                // A successful command that produced no result sends nothing.
                session.Context.EnqueueOutputCommandObject(finished.Result.IclCommandResult);
            }
        }

        private void ProcessCommandResult(Session session, IclCommandResult result, int resultVersion)
        {
            var repository = _repositoryFactory.RegisteredDeviceOutputCommandsRepository;
            lock (_outputRowLock)
            {
                // A result without a source command guid, or whose command was not stored for this
                // device, updates no row.
                var row = result.SourceCommandGuid == null ? null : repository.GetByRegisteredDeviceIdAndObjectGuid(session.Info.RegisteredDeviceId, result.SourceCommandGuid);
                if (row != null)
                {
                    // The row is read and written under the row lock, so a concurrent MarkSent
                    // does not overwrite these confirmation fields.
                    row.ConfirmedDate = DateTime.Now;
                    row.ConfirmationStatusCode = result.StatusCode;
                    row.ConfirmationStatusMessage = result.Message;
                    repository.Update(row);
                }
            }

            try
            {
                // Exceptions are logged and swallowed so one faulty result does not end the
                // session.
                result.ProcessCommandResult(session.Context, resultVersion);
            }
            catch (Exception e)
            {
                Log.E(Tag, "Processing result " + result.Name + " failed: " + e.Message);
            }
        }

        private void WriterLoop(Session session)
        {
            try
            {
                // Stored objects go out before anything from the queue.
                SendStoredObjects(session);
                while (true)
                {
                    // Returns false after 30 s without an object; cancelling the token throws
                    // instead, which ends the loop through the catch.
                    if (!session.OutputQueue.TryTake(out var delivery, KeepAliveIdleMs, session.Cancellation.Token))
                    {
                        if (_keepAliveEnabled)
                        {
                            session.Stream.WriteDataBlock(new byte[0], true);
                        }
                        continue;
                    }
                    // Checked when the object is taken, against what is still queued behind it.
                    if (IsSuperseded(session, delivery))
                    {
                        Log.D(Tag, () => "Queued " + delivery.CommandObject.Name + " superseded, not sent.");
                        continue;
                    }
                    // Serialization happens here on the writer thread, not when the object is
                    // queued.
                    var outputObject = CreateOutputCommandObject(session, delivery);
                    if (outputObject != null)
                    {
                        Send(session, outputObject);
                    }
                }
            }
            catch (Exception e)
            {
                if (!session.Cancellation.IsCancellationRequested)
                {
                    Log.W(Tag, "Writing failed: " + e.Message);
                    Task.Run(() => EndSession(session, e.Message));
                }
            }
        }

        /// <summary>
        /// Each object is sent as one data block.
        /// </summary>
        private static void Send(Session session, OutputCommandObject outputObject)
        {
            try
            {
                session.Stream.WriteDataBlock(outputObject.OutputCommandBinaryData, true);
            }
            catch
            {
                // The failure is reported to the object's handler and the exception rethrown, so
                // the writer ends the session.
                outputObject.InvokeOutputCommandObjectSendEvent(outputObject, OutputCommandObjectDeliveryStatus.Failed);
                throw;
            }
            outputObject.InvokeOutputCommandObjectSendEvent(outputObject, OutputCommandObjectDeliveryStatus.Success);
        }

        /// <summary>
        /// Sends the objects stored for the device that it has not been sent yet, oldest first.
        /// </summary>
        private void SendStoredObjects(Session session)
        {
            // Starts at 0 and becomes the id of the last row sent; it is passed with the page size
            // to the next query, and the loop ends when a query returns no rows.
            uint lastId = 0;
            while (true)
            {
                var rows = _repositoryFactory.RegisteredDeviceOutputCommandsRepository
                    .GetOutputCommandsForRegisteredDeviceId(session.Info.RegisteredDeviceId, lastId, StoredObjectsPageSize).ToList();
                if (rows.Count == 0)
                {
                    return;
                }
                foreach (var row in rows)
                {
                    lastId = row.Id;
                    var storedObject = row.OutputCommandEntity;
                    // Stored objects are sent as they are stored and are not checked for being
                    // superseded; each one's handler records the outcome in its row.
                    Send(session, new OutputCommandObject(storedObject.ObjectGuid, storedObject.Data, (o, status) => MarkSent(row, status)));
                }
            }
        }

        /// <summary>
        /// Null when the object is not to be sent: a stored one that was sent already.
        /// </summary>
        private OutputCommandObject CreateOutputCommandObject(Session session, OutputCommandObjectDelivery delivery)
        {
            var commandObject = delivery.CommandObject;
            var data = Serialize(commandObject);
            // Online objects have no stored row, so nothing records whether they were sent.
            if (delivery.DeliveryMethod == OutputCommandDeliveryMethod.ConnectedDeviceOnlineDelivery)
            {
                return new OutputCommandObject(commandObject.Guid, data, null);
            }
            var deviceId = session.Info.RegisteredDeviceId;
            // An object queued through EnqueueOutputCommandObject is found by its guid; if no row
            // exists for this device yet, it is stored now.
            var row = _repositoryFactory.RegisteredDeviceOutputCommandsRepository.GetByRegisteredDeviceIdAndObjectGuid(deviceId, commandObject.Guid)
                      ?? StoreOutputCommandObject(commandObject, data, delivery.DeliveryMethod, delivery.DeliveryPriority, deviceId);
            // A row with a sent date was already delivered, for example by SendStoredObjects
            // earlier in this connect, so the object is not sent twice.
            if (row == null || row.SentDate != null)
            {
                return null;
            }
            return new OutputCommandObject(commandObject.Guid, data, (o, status) => MarkSent(row, status));
        }

        /// <summary>
        /// Stores the object for its target devices and returns the row of the connected device,
        /// or null when that device is not a target.
        /// </summary>
        private RegisteredDeviceOutputCommandEntity StoreOutputCommandObject(IclCommandObject commandObject, byte[] data,
            OutputCommandDeliveryMethod deliveryMethod, int priority, uint? connectedDeviceId)
        {
            var devices = _repositoryFactory.RegisteredDevicesRepository;
            // All-devices delivery targets every enabled registered device. Otherwise the one
            // target is the connected device, or else the most recently connected one, and an id
            // of 0 means none. With no session and a last device of id 7, the targets are [7] and
            // the method returns null.
            var targetIds = deliveryMethod == OutputCommandDeliveryMethod.AllRegisteredDevicesDelivery
                ? devices.GetAll().Where(x => x.Enabled).Select(x => x.Id).ToList()
                : new List<uint> { connectedDeviceId ?? devices.GetRecentlyConnectedDevices(1).FirstOrDefault()?.Id ?? 0 }.Where(x => x != 0).ToList();
            if (targetIds.Count == 0)
            {
                Log.W(Tag, "No registered device to store " + commandObject.Name + " for.");
                return null;
            }

            // One object row holds the data; each target gets its own assignment row that points
            // to it.
            var objectId = _repositoryFactory.OutputCommandObjectsRepository.Add(new OutputCommandObjectEntity
            {
                DateCreated = DateTime.Now,
                ObjectType = commandObject is IclCommandResult ? OutputCommandObjectsConstants.OutputCommandObjectTypeCommandResult : OutputCommandObjectsConstants.OutputCommandObjectTypeCommand,
                ObjectGuid = commandObject.Guid,
                Priority = priority,
                Data = data
            });
            RegisteredDeviceOutputCommandEntity connectedRow = null;
            foreach (var targetId in targetIds)
            {
                var row = new RegisteredDeviceOutputCommandEntity
                {
                    RegisteredDeviceId = targetId,
                    OutputCommandObjectId = objectId,
                    State = RegisteredDeviceOutputCommandEntity.RegisteredDeviceOutputCommandEntityState.Ok,
                    AssignedDate = DateTime.Now
                };
                row.Id = _repositoryFactory.RegisteredDeviceOutputCommandsRepository.Add(row);
                // A null connected id matches no target, so the method returns null when no device
                // is connected.
                if (targetId == connectedDeviceId)
                {
                    connectedRow = row;
                }
            }
            return connectedRow;
        }

        private void MarkSent(RegisteredDeviceOutputCommandEntity row, OutputCommandObjectDeliveryStatus status)
        {
            var repository = _repositoryFactory.RegisteredDeviceOutputCommandsRepository;
            lock (_outputRowLock)
            {
                // Re-read by id under the row lock so the reader's confirmation written meanwhile
                // is kept; if the row is gone the passed copy is used.
                row = repository.GetById(row.Id) ?? row;
                if (status == OutputCommandObjectDeliveryStatus.Success)
                {
                    row.SentDate = DateTime.Now;
                    row.State = RegisteredDeviceOutputCommandEntity.RegisteredDeviceOutputCommandEntityState.Ok;
                }
                else
                {
                    // A failed send keeps the sent date empty, so the object can be sent again
                    // later.
                    row.State = RegisteredDeviceOutputCommandEntity.RegisteredDeviceOutputCommandEntityState.SendFailure;
                }
                repository.Update(row);
            }
        }

        /// <summary>
        /// A queued command is dropped when a later queued command of the same name supersedes
        /// it, as that later command's MultiInstanceBehaviour says.
        /// </summary>
        private bool IsSuperseded(Session session, OutputCommandObjectDelivery delivery)
        {
            var command = delivery.CommandObject as IclCommand;
            if (command == null)
            {
                return false;
            }
            // The delivery has already been taken, so every entry in this snapshot of the queue
            // was queued after it.
            foreach (var later in session.OutputQueue.ToArray())
            {
                var laterCommand = later.CommandObject as IclCommand;
                if (laterCommand == null || laterCommand.Name != command.Name)
                {
                    continue;
                }
                switch (laterCommand.MultiInstanceBehaviour)
                {
                    case MultiInstanceBehaviour.ZapAllDuplicates:
                    case MultiInstanceBehaviour.Replace:
                    case MultiInstanceBehaviour.KeepLast:
                    case MultiInstanceBehaviour.KeepLastAndWaitForResult:
                        return true;
                    case MultiInstanceBehaviour.ZapAtMostOneDuplicate:
                        // A ZapAtMostOneDuplicate command drops only one earlier command. With A1,
                        // A2 and A3 queued in order and only A3 of that kind, taking A1 records A3
                        // and drops A1; taking A2 finds A3 already recorded, so A2 is sent.
                        if (session.UsedZaps.Add(later))
                        {
                            return true;
                        }
                        break;
                    case MultiInstanceBehaviour.ZapMatchingProperties:
                        // Two commands match when their serialized text is equal after the guid is
                        // removed from both.
                        if (GetPropertiesWithoutGuid(command) == GetPropertiesWithoutGuid(laterCommand))
                        {
                            return true;
                        }
                        break;
                }
            }
            return false;
        }

        private string GetPropertiesWithoutGuid(IclObject iclObject)
        {
            // Deletes each p element named Guid from the UTF-8 text of the serialized object; the
            // lazy pattern stops at the first closing tag after each match.
            return Regex.Replace(Encoding.UTF8.GetString(Serialize(iclObject)), "<p n=\"Guid\">.*?</p>", "");
        }

        /// <summary>
        /// One connection: the link, its reader/writer, the output queue, the running commands
        /// and the threads.
        /// </summary>
        private class Session
        {
            public Session(ConnectedRemoteDevice link, RemoteDevice remoteDevice)
            {
                Link = link;
                RemoteDevice = remoteDevice;
                // The session's reader and writer share the link's stream with the handshake
                // reader, which did not read past the signature line.
                Stream = new IclStreamReaderWriter(link.DataStream);
            }

            public ConnectedRemoteDevice Link { get; }
            public RemoteDevice RemoteDevice { get; }
            public IclStreamReaderWriter Stream { get; }
            public ConnectedRemoteDeviceInfo Info { get; set; }
            public CommandExecutionContext Context { get; set; }
            public BlockingCollection<OutputCommandObjectDelivery> OutputQueue { get; } = new BlockingCollection<OutputCommandObjectDelivery>();
            public RunningCommandTaskList RunningCommands { get; } = new RunningCommandTaskList();
            public ThreadGroup Threads { get; } = new ThreadGroup();
            public CancellationTokenSource Cancellation { get; } = new CancellationTokenSource();
            /// <summary>
            /// Later deliveries that have already dropped one earlier command under
            /// ZapAtMostOneDuplicate.
            /// </summary>
            public HashSet<OutputCommandObjectDelivery> UsedZaps { get; } = new HashSet<OutputCommandObjectDelivery>();
        }
    }
}
