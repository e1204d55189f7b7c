/*
 * Adds receive-side state: a concurrent dictionary of tracked nodes keyed by IP address, and a
 * cached list of this host's unicast addresses used to filter out our own packets.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using Solribex.Discovery.UdpIPv4.Messages;
using Solribex.Discovery.UdpIPv4.Scan;

namespace Solribex.Discovery.UdpIPv4.Session
{
    internal record ReceiverSession : FullSession
    {
        public ReceiverSession(FullSession fullSession) : base(fullSession)
        {
            // The address list is read once up front and held only weakly, so the garbage
            // collector can reclaim it. LocalAddresses hands GetLocalAddresses to GetOrSetTarget
            // to obtain the list again.
            localAddressesCache = new WeakReference<IPAddress[]>(GetLocalAddresses());
            // Sessions derived from this one through the record copy constructor, such as
            // ReceivedPacketSession, share this same dictionary instance.
            nodeTracking = new ConcurrentDictionary<IPAddress, NodeInfo>();
        }

        public ConcurrentDictionary<IPAddress, NodeInfo> NodeTracking => nodeTracking;

        public IPAddress[] LocalAddresses => localAddressesCache.GetOrSetTarget(GetLocalAddresses);

        public static ReceiverSession Create(FullSession fullSession) => new ReceiverSession(fullSession);

        /// <summary>
        /// Array.IndexOf compares with IPAddress.Equals, so a match is by address value rather than
        /// by reference.
        /// </summary>
        public bool IsLocalAddress(IPAddress address) => Array.IndexOf(LocalAddresses, address) > -1;

        private static IPAddress[] GetLocalAddresses() => LocalNetworkDiscoverer.GetUnicastAddresses().ToArray();


        private readonly WeakReference<IPAddress[]> localAddressesCache;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ConcurrentDictionary<IPAddress, NodeInfo> nodeTracking;
    }
}
