using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using Solribex.Discovery.UdpIPv4.Session;

namespace Solribex.Discovery.UdpIPv4.Scan
{
    internal static class LocalNetworkScanner
    {
        /// <summary>
        /// Sends one announce to every host address of the local subnets and completes with the
        /// counts. The subnets are read on each scan, so a changed network is followed.
        /// </summary>
        public static IObservable<LocalNetworkScanStat> Create(SenderSession session)
        {
            var port = session.ConstantConfiguration.NetworkScan.Port;
            var maximumNodesPerNetwork = session.ConstantConfiguration.NetworkScan.MaximumNodesPerNetwork;

            return Observable
                .FromAsync(ct => DatagramSender.SendAsync(session, session.ScanSocket,
                    LocalNetworkDiscoverer.GetLocalNetworks()
                        .SelectMany(network => GetHostAddresses(network, maximumNodesPerNetwork))
                        .Select(address => new IPEndPoint(address, port)), ct))
                .Select(result => new LocalNetworkScanStat(result.Sent, result.Failed));
        }

        /// <summary>
        /// The network and broadcast addresses are left out, and so is the interface's own address,
        /// so the machine does not announce to itself.
        /// </summary>
        private static IEnumerable<IPAddress> GetHostAddresses(UnicastIPAddressInformation network,
            int maximumNodesPerNetwork)
        {
            var ownAddress = BinaryPrimitives.ReadUInt32BigEndian(network.Address.GetAddressBytes());
            var mask = BinaryPrimitives.ReadUInt32BigEndian(network.IPv4Mask.GetAddressBytes());
            var hostCount = (int)Math.Clamp((long)~mask - 1, 0, maximumNodesPerNetwork);

            return Enumerable.Range(1, hostCount)
                .Select(i => (ownAddress & mask) + (uint)i)
                .Where(host => host != ownAddress)
                .Select(host => new IPAddress(BinaryPrimitives.ReverseEndianness(host)));
        }
    }
}
