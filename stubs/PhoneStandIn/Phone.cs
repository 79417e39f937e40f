// Phone stand-in: the phone's side of the ICL link. It listens on loopback, answers network
// discovery, the signature handshake and the hello, and hands each received object to the handler
// registered for its name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using IntercomLib.Objects;
using IntercomLib.Objects.Commands;
using IntercomLib.Objects.Data;
using IntercomLib.Objects.Factory;
using IntercomLib.Objects.Serialization.Xml;

namespace PhoneStandIn
{
    public class PhoneOptions
    {
        public string Address { get; set; } = "127.0.0.1";
        /// <summary>0 takes a free port; Phone.Port tells which.</summary>
        public int Port { get; set; }
        /// <summary>0 answers no discovery.</summary>
        public int DiscoveryPort { get; set; }
        public int DiscoveryReplyPort { get; set; } = 1911;
        public string DataFile { get; set; }
        public string DeviceGuid { get; set; }
        public string DeviceName { get; set; }
        /// <summary>Non-zero: every hello is answered with this status, then the link closes.</summary>
        public int RefuseHelloStatus { get; set; }
        public PropertyValueEncoding Encoding { get; set; } = PropertyValueEncoding.NoEncoding;
    }

    /// <summary>
    /// A request handler gets the session the object came on and the object; it answers through
    /// session.Send. Objects that are no PhoneObject (the library's own) are handled here only
    /// when a handler is registered for their name.
    /// </summary>
    public delegate void PhoneRequestHandler(PhoneSession session, IclObject request);

    public class Phone : IDisposable
    {
        private readonly List<PhoneSession> _sessions = new List<PhoneSession>();
        private TcpListener _listener;
        private UdpClient _discoveryClient;

        public Phone(PhoneOptions options)
        {
            Options = options;
            Data = options.DataFile != null ? JsonNode.Parse(File.ReadAllText(options.DataFile)) : new JsonObject();
            var device = Data["device"];
            DeviceGuid = options.DeviceGuid ?? (string)device?["guid"] ?? "5f0c6a3e2b7d4c1e9a8b7c6d5e4f3a2b";
            DeviceName = options.DeviceName ?? (string)device?["name"] ?? "Stand-in Phone";
            AppMajorVersion = (int?)device?["appMajorVersion"] ?? 1;
            AppMinorVersion = (int?)device?["appMinorVersion"] ?? 11;

            var factory = new IclObjectFactory();
            foreach (var signature in new[] { IclCommand.ObjectSignatureString, IclCommandResult.ObjectSignatureString, IclDataObject.ObjectSignatureString })
            {
                factory.RegisterObjectCreator(signature, new PhoneObjectCreator(signature));
            }
            Serializer = new IclObjectXmlSerializer(factory, options.Encoding);
            ConsoleCommands["quit"] = _ => Dispose();
            PhoneRequests.Register(this);
        }

        public PhoneOptions Options { get; }
        /// <summary>The data file as read; the device entry names the phone, PhoneRequests loads the rest.</summary>
        public JsonNode Data { get; }
        public string DeviceGuid { get; }
        public string DeviceName { get; }
        public int AppMajorVersion { get; }
        public int AppMinorVersion { get; }
        public int Port { get; private set; }
        public IclObjectXmlSerializer Serializer { get; }

        /// <summary>Handlers keyed by the received object's name.</summary>
        public Dictionary<string, PhoneRequestHandler> Handlers { get; } = new Dictionary<string, PhoneRequestHandler>();

        /// <summary>Console lines keyed by their first word; the rest of the line is passed on.</summary>
        public Dictionary<string, Action<string>> ConsoleCommands { get; } = new Dictionary<string, Action<string>>();

        public bool IsStopped { get; private set; }

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Parse(Options.Address), Options.Port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "Phone accept" }.Start();
            if (Options.DiscoveryPort != 0)
            {
                _discoveryClient = new UdpClient(new IPEndPoint(IPAddress.Any, Options.DiscoveryPort));
                new Thread(DiscoveryLoop) { IsBackground = true, Name = "Phone discovery" }.Start();
            }
        }

        /// <summary>Sends an object to every connected client that has said hello.</summary>
        public void Push(IclObject iclObject)
        {
            foreach (var session in Sessions)
            {
                session.TrySend(iclObject);
            }
        }

        public IReadOnlyList<PhoneSession> Sessions
        {
            get
            {
                lock (_sessions)
                {
                    return _sessions.ToList();
                }
            }
        }

        /// <summary>Runs console lines until "quit" or the end of input.</summary>
        public void RunConsole(TextReader input)
        {
            string line;
            while (!IsStopped && (line = input.ReadLine()) != null)
            {
                var parts = line.Trim().Split(new[] { ' ' }, 2);
                if (ConsoleCommands.TryGetValue(parts[0], out var command))
                {
                    command(parts.Length > 1 ? parts[1] : "");
                }
                else if (parts[0].Length > 0)
                {
                    Console.WriteLine("Commands: " + string.Join(", ", ConsoleCommands.Keys));
                }
            }
        }

        internal void Remove(PhoneSession session)
        {
            lock (_sessions)
            {
                _sessions.Remove(session);
            }
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    var session = new PhoneSession(this, client);
                    lock (_sessions)
                    {
                        _sessions.Add(session);
                    }
                    new Thread(session.Run) { IsBackground = true, Name = "Phone session" }.Start();
                }
            }
            catch (Exception e) when (IsStopped)
            {
                Log("Listener stopped: " + e.Message);
            }
        }

        /// <summary>
        /// Answers "VALREVIO-DISCOVERY|1|guid|ticks" with the reply line that NetworkDiscoveryClient
        /// reads, sent to the asker's address at the reply port. The guid names one discovery, so
        /// only its first probe is answered.
        /// </summary>
        private void DiscoveryLoop()
        {
            var answered = new HashSet<string>();
            try
            {
                while (true)
                {
                    var sender = new IPEndPoint(IPAddress.Any, 0);
                    var request = Encoding.ASCII.GetString(_discoveryClient.Receive(ref sender)).Split('|');
                    if (request.Length != 4 || request[0] != "VALREVIO-DISCOVERY" || request[1] != "1" || !answered.Add(request[2]))
                    {
                        continue;
                    }
                    var reply = Encoding.UTF8.GetBytes(string.Join("|", "VALREVIO-DISCOVERY-REPLY", "1", request[2], DeviceGuid, DeviceName, Port, Options.Address));
                    _discoveryClient.Send(reply, reply.Length, new IPEndPoint(sender.Address, Options.DiscoveryReplyPort));
                }
            }
            catch (Exception e) when (IsStopped)
            {
                Log("Discovery stopped: " + e.Message);
            }
        }

        public void Dispose()
        {
            IsStopped = true;
            _listener?.Stop();
            _discoveryClient?.Close();
            foreach (var session in Sessions)
            {
                session.Close();
            }
        }

        internal static void Log(string message)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + message);
        }
    }
}
