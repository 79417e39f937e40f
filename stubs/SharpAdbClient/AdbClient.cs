// Stand-in for SharpAdbClient's AdbClient and the phones attached over USB. The phones come from
// the setting BELBEVO_ADB_DEVICES, e.g.
//   emulator-5554=Pixel@127.0.0.1:9102;R58M12345=Galaxy@127.0.0.1:9104
// each online and reached at its loopback TCP end point, where a phone stand-in listens. A forward
// listens on 127.0.0.1:localPort and relays every connection to the phone's end point.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace SharpAdbClient
{
    public enum DeviceState
    {
        Online
    }

    public class DeviceData
    {
        public string Serial { get; set; }
        public DeviceState State { get; set; }
        public string Model { get; set; }
        public string Name { get; set; }
        internal IPEndPoint EndPoint { get; set; }
    }

    public class AdbClient
    {
        public const string DevicesVariable = "BELBEVO_ADB_DEVICES";

        // Forwards belong to the adb server, so they outlive the client that made them.
        private static readonly List<(string Serial, TcpListener Listener)> Forwards = new List<(string, TcpListener)>();

        public List<DeviceData> GetDevices()
        {
            var devices = new List<DeviceData>();
            foreach (var entry in (Environment.GetEnvironmentVariable(DevicesVariable) ?? string.Empty)
                         .Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // serial=model@host:port
                int eq = entry.IndexOf('=');
                int at = entry.LastIndexOf('@');
                if (eq <= 0 || at < eq)
                {
                    continue;
                }
                var model = entry.Substring(eq + 1, at - eq - 1);
                devices.Add(new DeviceData
                {
                    Serial = entry.Substring(0, eq).Trim(), State = DeviceState.Online, Model = model, Name = model,
                    EndPoint = IPEndPoint.Parse(entry.Substring(at + 1).Trim())
                });
            }
            return devices;
        }

        /// <summary>
        /// Listens on 127.0.0.1:localPort and relays each connection to the phone (whose end point
        /// stands for its remotePort). Returns the local port.
        /// </summary>
        public int CreateForward(DeviceData device, int localPort, int remotePort)
        {
            var phone = GetDevices().FirstOrDefault(d => d.Serial == device.Serial)
                        ?? throw new InvalidOperationException("device '" + device.Serial + "' not found");
            var listener = new TcpListener(IPAddress.Loopback, localPort);
            listener.Start();
            lock (Forwards)
            {
                Forwards.Add((device.Serial, listener));
            }
            Task.Run(() => AcceptLoop(listener, phone.EndPoint));
            return localPort;
        }

        public void RemoveAllForwards(DeviceData device)
        {
            lock (Forwards)
            {
                foreach (var forward in Forwards.Where(f => f.Serial == device.Serial).ToList())
                {
                    forward.Listener.Stop();
                    Forwards.Remove(forward);
                }
            }
        }

        private static async Task AcceptLoop(TcpListener listener, IPEndPoint phoneEndPoint)
        {
            while (true)
            {
                TcpClient local;
                try
                {
                    local = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return; // the forward was removed
                }
                _ = Relay(local, phoneEndPoint);
            }
        }

        private static async Task Relay(TcpClient local, IPEndPoint phoneEndPoint)
        {
            using (local)
            using (var phone = new TcpClient())
            {
                try
                {
                    await phone.ConnectAsync(phoneEndPoint);
                    var localStream = local.GetStream();
                    var phoneStream = phone.GetStream();
                    await Task.WhenAny(Pump(localStream, phoneStream, phone.Client),
                        Pump(phoneStream, localStream, local.Client));
                }
                catch (Exception)
                {
                    // the phone is not listening or a side closed: the local side is closed too
                }
            }
        }

        private static async Task Pump(NetworkStream from, NetworkStream to, Socket toSocket)
        {
            await from.CopyToAsync(to);
            toSocket.Shutdown(SocketShutdown.Send);
        }
    }
}
