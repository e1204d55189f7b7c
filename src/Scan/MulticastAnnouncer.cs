/*
 * Each subscription makes one send through DatagramSender on the session's multicast socket. The
 * group endpoint is read from the constant configuration once, when Create is called. BytesSent
 * reports the metadata length rather than a count returned by the socket.
 */
using System;
using System.Net;
using System.Reactive.Linq;
using Solribex.Discovery.UdpIPv4.Session;

namespace Solribex.Discovery.UdpIPv4.Scan
{
    internal static class MulticastAnnouncer
    {
        /// <summary>
        /// Sends one announce to the group and completes; a failed send produces no stat.
        /// </summary>
        public static IObservable<MulticastSendStat> Create(SenderSession session)
        {
            var multicast = session.ConstantConfiguration.Multicast;
            var destination = new IPEndPoint(multicast.GroupAddress, multicast.Port);

            return Observable
                .FromAsync(ct => DatagramSender.SendAsync(session, session.MulticastSocket, new[] { destination }, ct))
                .Where(result => result.Sent == 1)
                .Select(_ => new MulticastSendStat(destination, session.MetadataBytes.Count));
        }
    }
}
