using System.Net;
using System.Threading.Tasks;
using IntercomLib.Communication.Network;
using Xunit;

namespace BelbeVo.Tests
{
    /// <summary>
    /// Issue 12: what the pairing wizard's pages call below the view.
    /// </summary>
    public class PairingTests
    {
        /// <summary>
        /// The Wi-Fi page sends its discovery to the broadcast addresses; 127.255.255.255 is the
        /// loopback net's own broadcast address, so the send stays on this machine.
        /// </summary>
        [Fact]
        public async Task DiscoverySendsToABroadcastAddress()
        {
            await new NetworkDiscoveryClient().DiscoverDevicesAsync(new[] { IPAddress.Parse("127.255.255.255") }, 47910, 47911);
        }
    }
}
