/*
 * Connects to, discovers, pairs with and unpairs Bluetooth devices through the InTheHand.Net
 * library, as the Bluetooth form of CommunicationServerBase. Init only picks and logs the primary
 * radio, and Start and Stop only log, so ConnectDevice does the connecting, building its endpoint
 * from a MAC string and the service class GUID given to the constructor. The static methods need
 * no instance, and each first checks IsBluetoothSupported and throws ConnectionException when it
 * is false. Their Async forms run the same blocking calls on the thread pool.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using IntercomLib.Communication.Utils;
using LogLib;

namespace IntercomLib.Communication.Bluetooth
{
    public class BluetoothCommunicationServer : CommunicationServerBase
    {
        /// <summary>
        /// Set by Init to the primary radio; it stays null when Bluetooth is unsupported or no
        /// primary radio is found, because Init then returns early without throwing.
        /// </summary>
        private BluetoothRadio _bluetoothRadio;
        /// <summary>
        /// Parsed with Guid.Parse on every ConnectDevice call, before the try block, so a malformed
        /// value throws FormatException to the caller instead of giving a FailedToConnect result.
        /// </summary>
        private readonly string _serviceClassId;
        private const string Tag = "ICL:BlthComSrv";

        public BluetoothCommunicationServer(BlockingCollection<ConnectedRemoteDevice> connectionQueue, string serviceClassId) : base(connectionQueue)
        {
            _serviceClassId = serviceClassId;
        }

        public override string Name
        {
            get { return "BluetoothCommunicationServer"; }
        }

        public override ConnectionType ConnectionType
        {
            get { return ConnectionType.Bluetooth; }
        }

        /// <summary>
        /// Any exception from the library's support check is swallowed and reported as false, which
        /// lets each static method use this as its guard.
        /// </summary>
        public static bool IsBluetoothSupported
        {
            get
            {
                try
                {
                    return BluetoothRadio.IsSupported;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Failure here only logs a warning, and nothing is thrown.
        /// </summary>
        public override void Init()
        {
            if (!IsBluetoothSupported)
            {
                Log.W(Tag, "Bluetooth radio is not supported on this computer");
                return;
            }
            
            _bluetoothRadio = BluetoothRadio.PrimaryRadio;
            if (_bluetoothRadio == null)
            {
                Log.W(Tag, "Primary bluetooth radio not found, exiting");
                return;
            }
            
            Log.D(Tag, () => "Using BluetoothRadio: " + _bluetoothRadio.Name);
        }

        public override void Start()
        {
            Log.D(Tag, () => "Starting bluetooth communication server");
        }

        public override void Stop()
        {
            Log.D(Tag, () => "Stopping bluetooth communication server");
        }

        /// <summary>
        /// Unsupported Bluetooth throws, but errors while connecting are caught and returned as
        /// FailedToConnect with the exception message. On success the BluetoothClient and its
        /// stream are handed to the ConnectedBluetoothDevice.
        /// </summary>
        public override ConnectDeviceResult ConnectDevice(string deviceAddress)
        {
            if (!IsBluetoothSupported)
            {
                throw new ConnectionException("Bluetooth radio is not supported on this computer.");
            }
            
            BluetoothEndPoint ep = new BluetoothEndPoint(new BluetoothAddress(
                AddressUtils.ConvertMacToLong(deviceAddress)), Guid.Parse(_serviceClassId));
            
            BluetoothClient cli = new BluetoothClient();
            
            Log.D(Tag, () => "Connecting device: " + deviceAddress);
            
            try
            {
                // Synchronous: it returns once the link to the service on the remote device is
                // open, or throws.
                cli.Connect(ep);
                Log.D(Tag, () => "Device " + deviceAddress + " connected");
                var connectedDevice =
                    new ConnectedBluetoothDevice(
                        new RemoteDevice(IntercomLib.Communication.ConnectionType.Bluetooth, deviceAddress),
                        cli.GetStream(), cli);
                
                return new ConnectDeviceResult(ConnectStatus.Connected, connectedDevice);
            }
            catch (Exception e)
            {
                Log.E(Tag, e.Message);
                // The client is closed here because no result object takes it over on failure.
                cli.Close();
                return new ConnectDeviceResult(ConnectStatus.FailedToConnect, e.Message);
            }
        }

        public static IclBluetoothDeviceInfo[] DiscoverBluetoothDevices()
        {
            if (!IsBluetoothSupported)
            {
                throw new ConnectionException("Bluetooth radio is not supported on this computer.");
            }
            
            var bluetoothClient = new BluetoothClient();
            try
            {
                // Asks for at most 99 devices; the finally block closes the client whether this
                // returns or throws.
                var discoveredDevices = bluetoothClient.DiscoverDevices(99, true, true, true, false);

                return discoveredDevices.Select(d => new IclBluetoothDeviceInfo(d.DeviceName, d.DeviceAddress.ToString(),
                    d.Connected, d.Authenticated, d.Remembered, d.LastSeen, d.LastUsed)).ToArray();
            }
            finally
            {
                bluetoothClient.Close();
            }
        }

        /// <summary>
        /// A ConnectionException from the guard surfaces when the returned task is awaited.
        /// </summary>
        public static async Task<IclBluetoothDeviceInfo[]> DiscoverBluetoothDevicesAsync()
        {
            return await Task.Run(() => DiscoverBluetoothDevices());
        }

        /// <summary>
        /// Any exception from the library is logged and turned into false, so false can also mean
        /// an error was caught; only unsupported Bluetooth throws.
        /// </summary>
        public static bool RemoveDevice(string deviceAddress)
        {
            if (!IsBluetoothSupported)
            {
                throw new ConnectionException("Bluetooth radio is not supported on this computer.");
            }

            try
            {
                return BluetoothSecurity.RemoveDevice(new BluetoothAddress(AddressUtils.ConvertMacToLong(deviceAddress)));
            }
            catch (Exception e)
            {
                Log.E(Tag, e.Message);
                return false;
            }
        }

        public static async Task<bool> RemoveDeviceAsync(string deviceAddress)
        {
            return await Task.Run(() => RemoveDevice(deviceAddress));
        }

        /// <summary>
        /// Same contract as RemoveDevice: the pin goes to the library unchanged, caught exceptions
        /// become false, and only unsupported Bluetooth throws.
        /// </summary>
        public static bool PairRequest(string deviceAddress, string pin)
        {
            if (!IsBluetoothSupported)
            {
                throw new ConnectionException("Bluetooth radio is not supported on this computer.");
            }

            try
            {
                return BluetoothSecurity.PairRequest(
                    new BluetoothAddress(AddressUtils.ConvertMacToLong(deviceAddress)), pin);
            }
            catch (Exception e)
            {
                Log.E(Tag, e.Message);
                return false;
            }
        }

        public static async Task<bool> PairRequestAsync(string deviceAddress, string pin)
        {
            return await Task.Run(() => PairRequest(deviceAddress, pin));
        }
    }
}
