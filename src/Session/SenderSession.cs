/*
 * Serializes the volatile metadata value once, when Create runs, and keeps the bytes alongside the
 * full session so they can be reused on every send.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Solribex.Discovery.UdpIPv4.Session
{
    internal sealed record SenderSession : FullSession
    {
        public SenderSession(FullSession fullSession, ArraySegment<byte> metadataBytes) : base(fullSession) =>
            this.metadataBytes = metadataBytes;

        public ArraySegment<byte> MetadataBytes => metadataBytes;

        /// <summary>
        /// The bytes reflect MetadataValue as it was at creation. A later change to that value
        /// needs a new SenderSession before it appears in sent packets.
        /// </summary>
        public static SenderSession Create(FullSession fullSession)
        {
            var metadataBytes = fullSession.ConstantConfiguration.Metadata.Serializer.SerializeToArraySegment(
                fullSession.VolatileConfiguration.MetadataValue,
                fullSession.ConstantConfiguration.Metadata.MetadataType);

            return new SenderSession(fullSession, metadataBytes);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ArraySegment<byte> metadataBytes;
    }
}
