using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Solribex.Discovery.UdpIPv4.Scan
{
    internal static class LocalNetworkDiscoverer
    {
        /// <summary>
        /// Every IPv4 address of the machine, loopback included, so that its own datagrams can be
        /// recognised whichever interface they came back through.
        /// </summary>
        public static IEnumerable<IPAddress> GetUnicastAddresses()
        {
            return GetIPv4Addresses(NetworkInterface.GetAllNetworkInterfaces())
                .Select(information => information.Address);
        }

        /// <summary>
        /// The IPv4 addresses, with their masks, of the interfaces that are up and reach other
        /// machines.
        /// </summary>
        public static IEnumerable<UnicastIPAddressInformation> GetLocalNetworks()
        {
            return GetIPv4Addresses(NetworkInterface.GetAllNetworkInterfaces()
                .Where(i => i.OperationalStatus == OperationalStatus.Up &&
                            i.NetworkInterfaceType != NetworkInterfaceType.Loopback));
        }

        private static IEnumerable<UnicastIPAddressInformation> GetIPv4Addresses(IEnumerable<NetworkInterface> interfaces)
        {
            return interfaces
                .SelectMany(i => i.GetIPProperties().UnicastAddresses)
                .Where(information => information.Address.AddressFamily == AddressFamily.InterNetwork);
        }
    }
}
