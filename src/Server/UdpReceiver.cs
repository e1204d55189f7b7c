using System;
using System.Buffers;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Solribex.Discovery.UdpIPv4.Messages;
using Solribex.Discovery.UdpIPv4.Session;

namespace Solribex.Discovery.UdpIPv4.Server
{
    internal static class UdpReceiver
    {
        /// <summary>
        /// Reads the datagrams of one origin's socket until the subscription is disposed or the
        /// socket is closed; either ends the stream quietly.
        /// </summary>
        public static IObservable<ReceivedPacketSession> ObservePacketsFrom(ReceiverSession session, AnnounceOrigin origin)
        {
            var socket = origin switch
            {
                AnnounceOrigin.Multicast => session.MulticastSocket,
                AnnounceOrigin.PointToPoint => session.PtpSocket,
                AnnounceOrigin.NetworkScan => session.ScanSocket,

                var value => Throws.IncompleteMatches<Socket>(value)
            };

            return Observable.Create<ReceivedPacketSession>((o, ct) => ReceiveAsync(o, session, origin, socket, ct));
        }

        /// <summary>
        /// Each datagram gets a buffer of its own, rented from the shared pool; PacketDeserializer
        /// returns it once read. A buffer that is never handed on goes back here.
        /// </summary>
        private static async Task ReceiveAsync(IObserver<ReceivedPacketSession> observer, ReceiverSession session,
            AnnounceOrigin origin, Socket socket, CancellationToken cancellationToken)
        {
            var anySender = new IPEndPoint(IPAddress.Any, 0);

            try
            {
                while (true)
                {
                    var buffer = ArrayPool<byte>.Shared.Rent(session.ConstantConfiguration.Metadata.BufferSize);
                    SocketReceiveFromResult result;

                    try
                    {
                        result = await socket.ReceiveFromAsync(buffer, SocketFlags.None, anySender, cancellationToken)
                            .ConfigureAwait(false);
                    }
                    catch
                    {
                        ArrayPool<byte>.Shared.Return(buffer);
                        throw;
                    }

                    observer.OnNext(new ReceivedPacketSession(session, ((IPEndPoint)result.RemoteEndPoint).Address,
                        origin, new ArraySegment<byte>(buffer, 0, result.ReceivedBytes)));
                }
            }
            catch (Exception e) when (e is OperationCanceledException or ObjectDisposedException
                                          or SocketException { SocketErrorCode: SocketError.OperationAborted })
            {
            }
        }
    }
}
