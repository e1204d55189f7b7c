/*
 * Copies an IPEndPoint into a new instance with the same address and port.
 */
using System.Net;

namespace Solribex.Discovery.UdpIPv4
{
    internal static class EndPointExtensions
    {
        public static IPEndPoint Clone(this IPEndPoint ipEndPoint)
        {
            return new(ipEndPoint.Address, ipEndPoint.Port);
        }
    }
}
