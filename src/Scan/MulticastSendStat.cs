using System.Net;

namespace Solribex.Discovery.UdpIPv4.Scan
{
    /// <summary>
    /// Counts one announce that reached the network stack; a failed send produces none.
    /// </summary>
    public sealed record MulticastSendStat(IPEndPoint Destination, int BytesSent);
}
