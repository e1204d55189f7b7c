/*
 * Builds a stream that, on each subscription, sends one announce from the point-to-point socket to
 * every configured address and then completes with the sent and failed counts.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using Solribex.Discovery.UdpIPv4.Session;

namespace Solribex.Discovery.UdpIPv4.Scan
{
    internal static class PtpScanner
    {
        /// <summary>
        /// Sends one announce to each configured address and completes with the counts.
        /// </summary>
        public static IObservable<PtpScanStat> Create(SenderSession session)
        {
            var port = session.ConstantConfiguration.PtpScan.Port;
            var destinations = session.VolatileConfiguration.PtpAnnounce.PtpAddresses
                .Select(entry => IPAddress.TryParse(entry, out var address) &&
                                 address.AddressFamily == AddressFamily.InterNetwork
                    ? new IPEndPoint(address, port)
                    : null);

            return Observable
                .FromAsync(ct => DatagramSender.SendAsync(session, session.PtpSocket, destinations, ct))
                .Select(result => new PtpScanStat(result.Sent, result.Failed));
        }
    }
}
