// Phone stand-in: console program standing in for the phone on loopback.
//   dotnet run --project stubs/PhoneStandIn -- --port 9101 --data stubs/PhoneStandIn/phone-data.json
// Options: --port N (TCP, default 9101), --discovery-port N (UDP, default 1910, 0 = off),
// --reply-port N (default 1911), --data FILE, --guid G, --name NAME, --refuse STATUS (hello status
// sent instead of 0), --encoding NoEncoding|Base64. Type "quit" to stop.
using System;
using System.Threading;
using IntercomLib.Objects.Serialization.Xml;

namespace PhoneStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new PhoneOptions { Port = 9101, DiscoveryPort = 1910 };
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                var value = args[i + 1];
                switch (args[i])
                {
                    case "--port": options.Port = int.Parse(value); break;
                    case "--discovery-port": options.DiscoveryPort = int.Parse(value); break;
                    case "--reply-port": options.DiscoveryReplyPort = int.Parse(value); break;
                    case "--data": options.DataFile = value; break;
                    case "--guid": options.DeviceGuid = value; break;
                    case "--name": options.DeviceName = value; break;
                    case "--refuse": options.RefuseHelloStatus = int.Parse(value); break;
                    case "--encoding": options.Encoding = Enum.Parse<PropertyValueEncoding>(value); break;
                    default:
                        Console.Error.WriteLine("Unknown option " + args[i]);
                        return 2;
                }
            }

            using (var phone = new Phone(options))
            {
                phone.Start();
                Console.WriteLine($"Phone stand-in '{phone.DeviceName}' ({phone.DeviceGuid}) listening on {options.Address}:{phone.Port}");
                phone.RunConsole(Console.In);
                // With no console input (run in the background) the phone runs until it is killed.
                if (!phone.IsStopped)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
            }
            return 0;
        }
    }
}
