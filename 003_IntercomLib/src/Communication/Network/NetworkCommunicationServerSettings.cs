/*
 * Holds the UDP discovery port and TCP listen port as public static fields that start at fixed
 * defaults and can be overwritten.
 */
namespace IntercomLib.Communication.Network
{
    public class NetworkCommunicationServerSettings
    {
        private const int UdpDiscoveryListenPortDefault = 8888;
        private const int NetworkTcpListenPortDefault = 8000;

        public static int UdpDiscoveryListenPort = UdpDiscoveryListenPortDefault;
        public static int NetworkTcpListenPort = NetworkTcpListenPortDefault;
    }
}
