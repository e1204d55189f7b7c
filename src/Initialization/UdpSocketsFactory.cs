using System;
using System.Net;
using System.Net.Sockets;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solribex.Discovery.UdpIPv4.Configuration;
using Solribex.Discovery.UdpIPv4.Session;
using Solribex.Infrastructure.Diagnostics;

namespace Solribex.Discovery.UdpIPv4.Initialization {
    /// <summary>
    /// Offers a factory capable of preparing UDP sockets with up-to-date settings.
    /// </summary>
    internal static class UdpSocketsFactory {
        /// <summary>
        /// Creates a new instance of UDP sockets that are configured according to the
        /// specified configuration.
        /// </summary>
        /// <param name="initialSession">
        /// A snapshot of the session context upon starting the discovery layer.
        /// </param>
        /// <returns>An observable sequence of successfully created UDP sockets.</returns>
        public static IObservable<PreparedSession> Create(InitialSession initialSession) {
            // Sockets are created on each subscription, and unsubscribing runs the disposable
            // returned by CreateSockets.
            return Observable.Create<PreparedSession>(o => CreateSockets(o, initialSession));
        }

        private static IDisposable CreateSockets(IObserver<PreparedSession> observer, InitialSession session) {
            ConstantUdpDiscoveryConfiguration config = session.ConstantConfiguration;

            // Three sockets bound to separate ports, one per discovery mode: multicast,
            // point-to-point and network scan.
            var multicastSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            var ptpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            var networkScanSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

            try {
                // Non-blocking sockets remove the possibility of asynchronously using
                // the disposable after a call to dispose (makes the code simpler).
                multicastSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                // ReuseAddress has to be set before Bind to take effect, so this block must stay
                // ahead of the Bind calls.
                ptpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                networkScanSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                // Only the network scan socket is switched to non-blocking; the other two keep the
                // default blocking mode.
                networkScanSocket.Blocking = false;

                // UDP client should connect to same port (also from multicast messages).
                multicastSocket.Bind(new IPEndPoint(IPAddress.Any, config.Multicast.Port));
                ptpSocket.Bind(new IPEndPoint(IPAddress.Any, config.PtpScan.Port));
                networkScanSocket.Bind(new IPEndPoint(IPAddress.Any, config.NetworkScan.Port));

                // Joining the group needs a bound socket, so it comes after Bind. Any interface is
                // passed, letting the system choose where to join.
                multicastSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership,
                                                new MulticastOption(config.Multicast.GroupAddress, IPAddress.Any));
                multicastSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, config.Multicast.HopLimit);

                // Only one session is pushed and OnCompleted is never called, so the sequence
                // stays open until the subscription is disposed.
                observer.OnNext(new PreparedSession(session, multicastSocket, ptpSocket, networkScanSocket));
            }
            catch (Exception e) {
                // The failure is logged before being forwarded, and the disposable below is still
                // returned so the sockets get closed.
                session.LogStorage.AddEntry(e);
                observer.OnError(e);
            }

            // The state tuple is captured so the disposal delegate needs no closure over locals.
            return Disposable.Create((multicastSocket, ptpSocket, networkScanSocket,
                                      config.Multicast.GroupAddress), s => {
                try {
                    // Leaving the group can throw, for example when the join never happened; the
                    // finally block still closes all three sockets.
                    s.multicastSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership,
                                                      new MulticastOption(s.GroupAddress, IPAddress.Any));
                }
                finally {
                    s.multicastSocket.Dispose();
                    s.ptpSocket.Dispose();
                    s.networkScanSocket.Dispose();
                }
            });
        }
    }
}
