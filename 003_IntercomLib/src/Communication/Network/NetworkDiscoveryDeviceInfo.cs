/*
 * Immutable record of one discovered device's name, address and port; DisplayString renders it as
 * "Name (Address:Port)".
 */
namespace IntercomLib.Communication.Network
{
    public class NetworkDiscoveryDeviceInfo
    {
        public NetworkDiscoveryDeviceInfo(string deviceName, string ipAddress, int port)
        {
            Name = deviceName;
            Address = ipAddress;
            Port = port;
        }

        public string Name { get; }
        public string Address { get; }
        public int Port { get; }

        public string DisplayString => $"{Name} ({Address}:{Port})";
    }
}
