/*
 * Builds an IPAddress from a byte span by copying the span into an array, so the span must hold 4
 * or 16 bytes.
 */
using System.Net;

namespace Solribex.Discovery.UdpIPv4
{
    internal static class IPAddressFactory
    {
        public static IPAddress? FromBytes(System.ReadOnlySpan<byte> bytes)
        {
            return new IPAddress(bytes.ToArray());
        }
    }
}
