/*
 * Describes one received datagram: the sender's address, the announce channel it arrived on, and
 * the byte segment holding its payload. Because it builds on the receiver session, handlers also
 * reach node tracking and configuration.
 */
using System;
using System.Diagnostics;
using System.Net;
using Solribex.Discovery.UdpIPv4.Messages;

namespace Solribex.Discovery.UdpIPv4.Session
{
    internal sealed record ReceivedPacketSession : ReceiverSession
    {
        public ReceivedPacketSession(
            ReceiverSession receiverSession, IPAddress ipAddress, AnnounceOrigin origin, ArraySegment<byte> segment) :
            base(receiverSession)
        {
            this.ipAddress = ipAddress;
            this.origin = origin;
            // The segment's array is returned to the shared pool by PacketDeserializer. Any copy
            // of this record shares that array and must not read it afterwards.
            this.segment = segment;
        }

        public IPAddress IPAddress => ipAddress;
        public AnnounceOrigin Origin => origin;
        public ArraySegment<byte> Segment => segment;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IPAddress ipAddress;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly AnnounceOrigin origin;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ArraySegment<byte> segment;
    }
}
