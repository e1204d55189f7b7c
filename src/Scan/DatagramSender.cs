using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Solribex.Discovery.UdpIPv4.Session;

namespace Solribex.Discovery.UdpIPv4.Scan
{
    internal static class DatagramSender
    {
        /// <summary>
        /// Sends the session's metadata to each destination; a null destination or a failed send is
        /// counted as failed, and a failed send is logged, so one bad address never ends the
        /// worker's streams.
        /// </summary>
        public static async Task<(int Sent, int Failed)> SendAsync(SenderSession session, Socket socket,
            IEnumerable<IPEndPoint?> destinations, CancellationToken cancellationToken)
        {
            var sent = 0;
            var failed = 0;

            foreach (var destination in destinations)
            {
                if (destination == null)
                {
                    failed++;
                    continue;
                }

                try
                {
                    await socket.SendToAsync(session.MetadataBytes, SocketFlags.None, destination, cancellationToken)
                        .ConfigureAwait(false);
                    sent++;
                }
                catch (SocketException e)
                {
                    session.LogStorage.AddEntry(e);
                    failed++;
                }
            }

            return (sent, failed);
        }
    }
}
