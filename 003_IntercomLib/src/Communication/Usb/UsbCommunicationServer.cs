/*
 * Connects Android devices over USB through adb. Each attempt first makes sure an adb server is
 * running, starting adb.exe from beside the application if needed. It then finds the device by
 * serial, forwards host port 9000 to device port 9000 and opens a loopback TCP socket. The socket
 * goes back in a ConnectedUsbDevice, and failures become FailedToConnect results instead of
 * exceptions. Init, Start and Stop only log.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using SharpAdbClient;
using LogLib;

namespace IntercomLib.Communication.Usb
{
    public class UsbCommunicationServer : CommunicationServerBase
    {
        private const string Tag = "ICL:UsbComSrv";

        public UsbCommunicationServer(BlockingCollection<ConnectedRemoteDevice> connectionQueue) : base(connectionQueue)
        {
        }
        public override string Name => "UsbCommunicationServer";
        public override ConnectionType ConnectionType => Communication.ConnectionType.UsbAdb;

        public override void Init()
        {
        }

        public override void Start()
        {
            Log.D(Tag, () => "Starting USB communication server");
        }

        public override void Stop()
        {
            Log.D(Tag, () => "Stopping USB communication server");
        }

        public override ConnectDeviceResult ConnectDevice(string deviceAddress)
        {
            Socket socket = null;
            try
            {
                GetExistingOrStartNewAdbServer();

                var adbClient = new AdbClient();
                // The serial must match exactly, including case; devices with an empty serial are
                // skipped.
                var device = adbClient.GetDevices().FirstOrDefault(x => !string.IsNullOrEmpty(x.Serial) && x.Serial.Equals(deviceAddress));
                if (device == null)
                {
                    return new ConnectDeviceResult(ConnectStatus.FailedToConnect, "Device not found (not connected?)");
                }
                if (device.State != DeviceState.Online)
                {
                    return new ConnectDeviceResult(ConnectStatus.FailedToConnect, "Device not online (not authorized?)");
                }

                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                
                const int devicePort = 9000;
                const int hostPort = 9000;
                // The device's old forwards are cleared before the new one is created, so none
                // from an earlier attempt lingers.
                adbClient.RemoveAllForwards(device);
                adbClient.CreateForward(device, hostPort, devicePort);

                var remoteIpAddress = IPAddress.Loopback;
                var remotePort = hostPort;
                var deviceInfoString = $"{deviceAddress} ({remoteIpAddress}:{remotePort})";

                Log.D(Tag, () => "Connecting device: " + deviceInfoString);
                // NetworkStream(socket) does not own the socket, so ConnectedUsbDevice.Close shuts
                // it directly.
                socket.Connect(remoteIpAddress, remotePort);
                Log.D(Tag, () => "Device " + deviceInfoString + " connected.");

                return new ConnectDeviceResult(ConnectStatus.Connected, new ConnectedUsbDevice(
                    new RemoteDevice(ConnectionType.UsbAdb, deviceAddress), new NetworkStream(socket), socket));
            }
            catch (Exception ex)
            {
                // Any exception, including ConnectionException from the adb check, becomes a
                // FailedToConnect result with its message, and a socket already created is closed.
                Log.E(Tag, ex.Message);
                socket?.Close();
                return new ConnectDeviceResult(ConnectStatus.FailedToConnect, ex.Message);
            }
        }


        /// <summary>
        /// Returns a running adb server and starts one if needed. Throws ConnectionException if the
        /// executable is missing, starting it throws, or the server is still down afterwards.
        /// Callers here ignore the returned object.
        /// </summary>
        private static AdbServer GetExistingOrStartNewAdbServer()
        {
            var adbServer = new AdbServer();
            var adbServerStatus = adbServer.GetStatus();
            if (adbServerStatus.IsRunning)
            {//ok, running...
                return adbServer;
            }

            //try to start it
            string adbPath = GetAdbServerPath();
            Log.D(Tag, () => "Adb server not running, trying to start a new instance. Adb server path: " + adbPath);
            if (!File.Exists(adbPath))
            {
                var errorMessage = "Adb server executable (adb.exe) not found, path: " + adbPath;
                Log.E(Tag, errorMessage);
                throw new ConnectionException(errorMessage);
            }

            try
            {
                Log.D(Tag, () => "Starting adb server.");
                // Any exception from starting is rewrapped below with its message only; the inner
                // exception is dropped.
                var result = adbServer.StartServer(adbPath, true);
                Log.D(Tag, () => $"Adb server started with result: {result}");
            }
            catch (Exception e)
            {
                var msg = "Failed to start adb server: " + e.Message;
                Log.E(Tag, msg);
                throw new ConnectionException(msg);
            }

            if (adbServer.GetStatus().IsRunning)
            {//ok, running...
                return adbServer;
            }
            else
            {//still not running...

                Log.E(Tag, "Failed to get adb server: the adb server is not running.");
                throw new ConnectionException("Failed to get adb server: the adb server is not running.");
            }
        }
        /// <summary>
        /// Runs the blocking adb calls on a thread-pool thread, so a ConnectionException surfaces
        /// when the task is awaited. Each label is the device's model, else its name, else an empty
        /// string.
        /// </summary>
        public static async Task<IclUsbDeviceInfo[]> DiscoverDevicesAsync()
        {
            return await Task.Run(() =>
            {
                GetExistingOrStartNewAdbServer();

                return new AdbClient().GetDevices().Select(d => new IclUsbDeviceInfo(
                   string.IsNullOrEmpty(d.Model) ? d.Name ?? string.Empty : d.Model, 
                   d.Serial, d.State.ToString(), d.State == DeviceState.Online)).ToArray();
            });
        }

        /// <summary>
        /// Base directory C:\App\ gives C:\App\adb\adb.exe.
        /// </summary>
        public static string GetAdbServerPath()
        {
            var selfDirectory = AppContext.BaseDirectory;
            return selfDirectory == null ? null : Path.Combine(selfDirectory, "adb", "adb.exe");
        }
    }

}
