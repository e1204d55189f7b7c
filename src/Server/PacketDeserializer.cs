/*
 * Turns one received discovery packet into a node-tracking update on a background thread.
 * UpdateAvailability schedules UpdateAvailabilityCore on the default scheduler, emits its single
 * result and drops nulls, so packets from this host's own addresses produce nothing. For any other
 * packet the payload is deserialized into metadata, and the session's tracking dictionary either
 * creates a first-probe entry or advances the existing one. The packet's pooled buffer is returned
 * to the shared pool in a finally block, so the segment is unusable once this completes.
 */
using System;
using System.Buffers;
using System.Net;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Solribex.Discovery.UdpIPv4.Messages;
using Solribex.Discovery.UdpIPv4.Session;

namespace Solribex.Discovery.UdpIPv4.Server
{
    internal static class PacketDeserializer
    {
        public static IObservable<NodeInfo> UpdateAvailability(ReceivedPacketSession session)
        {
            return Observable
                .Start(() => UpdateAvailabilityCore(session), Scheduler.Default)
                .WhereNotNull();
        }

        private static NodeInfo? UpdateAvailabilityCore(ReceivedPacketSession packetSession)
        {
            try
            {
                // Our own announcements come back to us; they are ignored, but the finally block
                // still returns the buffer.
                if (packetSession.IsLocalAddress(packetSession.IPAddress))
                {
                    return null;
                }

                // Metadata is deserialized here, before the finally block hands the array back to
                // the pool.
                var updateData = new UpdateData(
                    packetSession.Origin,
                    GetPacketMetadata(packetSession),
                    packetSession.ConstantConfiguration.NumberOfProbesUntilStable);

                // This AddOrUpdate overload passes updateData to both callbacks, so no closure is
                // allocated; under contention the update callback may run more than once.
                return packetSession.NodeTracking.AddOrUpdate(
                    packetSession.IPAddress, CreateCore, UpdateCore, updateData);
            }
            finally
            {
                // The array must have been rented from ArrayPool<byte>.Shared, and it is returned
                // even if deserialization throws.
                ArrayPool<byte>.Shared.Return(packetSession.Segment.Array!);
            }
        }

        private static NodeInfo CreateCore(IPAddress key, UpdateData data)
        {
            return NodeInfo.CreateFirstProbe(key, data.Origin, data.Metadata, data.NumberOfProbesUntilStable);
        }

        private static NodeInfo UpdateCore(IPAddress key, NodeInfo currentInfo, UpdateData data)
        {
            return currentInfo.UpdateSuccessful(data.Origin, data.Metadata, data.NumberOfProbesUntilStable);
        }

        internal static object? GetPacketMetadata(ReceivedPacketSession packetSession)
        {
            return packetSession.ConstantConfiguration.Metadata.Serializer.DeserializeFromArraySegment(
                packetSession.Segment, packetSession.ConstantConfiguration.Metadata.MetadataType);
        }


        /// <summary>
        /// Bundles the three values so that a single argument reaches both AddOrUpdate callbacks.
        /// </summary>
        private readonly struct UpdateData
        {
            public readonly AnnounceOrigin Origin;
            public readonly object? Metadata;
            public readonly int NumberOfProbesUntilStable;

            public UpdateData(AnnounceOrigin origin, object? metadata, int numberOfProbesUntilStable)
            {
                Origin = origin;
                Metadata = metadata;
                NumberOfProbesUntilStable = numberOfProbesUntilStable;
            }
        }
    }
}
