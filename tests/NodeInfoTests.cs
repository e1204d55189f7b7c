/*
 * Drives NodeInfo's availability directly, with no sockets. Every update returns a new NodeInfo,
 * so each step is reassigned. The probe and miss thresholds are passed to each call, which lets a
 * test vary them per step.
 */
using System;
using System.Net;
using Solribex.Discovery.UdpIPv4.Messages;
using Xunit;

namespace Solribex.Discovery.UdpIPv4.Tests
{
    public class NodeInfoTests
    {
        private static readonly IPAddress Peer = IPAddress.Parse("127.0.0.2");

        /// <summary>
        /// One successful point-to-point probe whose stable threshold defaults to three.
        /// </summary>
        private static NodeInfo Probe(NodeInfo node, int probesUntilStable = 3) =>
            node.UpdateSuccessful(AnnounceOrigin.PointToPoint, "peer", probesUntilStable);

        /// <summary>
        /// One missed probe whose offline threshold defaults to three.
        /// </summary>
        private static NodeInfo Miss(NodeInfo node, int probesUntilOffline = 3) =>
            node.UpdateMissing(DateTimeOffset.Now, probesUntilOffline);

        [Fact]
        public void AProbingNodeTurnsStableOnItsNthProbe()
        {
            // CreateFirstProbe counts as the first probe and the helper adds the second, so with a
            // threshold of three the node is still probing.
            var node = Probe(NodeInfo.CreateFirstProbe(Peer, AnnounceOrigin.PointToPoint, "peer", 3));
            Assert.Equal(NodeAvailability.Probing, node.Availability);

            node = Probe(node);
            Assert.Equal(NodeAvailability.Stable, node.Availability);
            // Creation plus two probes gives a count of three, which meets the threshold.
            Assert.Equal(3, node.ConsecutiveSuccessfulProbes);
        }

        [Fact]
        public void AStableNodeTurnsUnstableOnItsFirstMissAndOfflineOnItsNthThenProbingOnAProbe()
        {
            // A stable threshold of one makes the node stable as it is created, as the last fact
            // also checks.
            var node = NodeInfo.CreateFirstProbe(Peer, AnnounceOrigin.PointToPoint, "peer", 1);
            // With an offline threshold of three, the first miss only makes the node unstable, and
            // the third miss takes it offline.
            node = Miss(node);
            Assert.Equal(NodeAvailability.Unstable, node.Availability);

            node = Miss(node);
            Assert.Equal(NodeAvailability.Unstable, node.Availability);
            node = Miss(node);
            Assert.Equal(NodeAvailability.Offline, node.Availability);

            // A single probe from offline gives probing, not stable, because the stable threshold
            // here is three.
            Assert.Equal(NodeAvailability.Probing, Probe(node).Availability);
        }

        [Fact]
        public void AnUnstableNodeTurnsStableAgainOnItsNthProbe()
        {
            var node = Miss(NodeInfo.CreateFirstProbe(Peer, AnnounceOrigin.PointToPoint, "peer", 1));

            // After a miss, two probes are not enough, and the third one makes the node stable
            // again.
            node = Probe(Probe(node));
            Assert.Equal(NodeAvailability.Unstable, node.Availability);
            Assert.Equal(NodeAvailability.Stable, Probe(node).Availability);
        }

        [Fact]
        public void AThresholdOfOneActsOnTheFirstProbeOrMiss()
        {
            // An offline threshold of one takes a probing node straight to offline on its first
            // miss, skipping unstable.
            var offline = Miss(NodeInfo.CreateFirstProbe(Peer, AnnounceOrigin.PointToPoint, "peer", 3), 1);
            Assert.Equal(NodeAvailability.Offline, offline.Availability);
            Assert.Equal(NodeAvailability.Stable, Probe(offline, 1).Availability);
            Assert.Equal(NodeAvailability.Stable, NodeInfo.CreateFirstProbe(Peer, AnnounceOrigin.Multicast, "peer", 1).Availability);
        }

        [Fact]
        public void TheLowestOriginSeenIsKept()
        {
            // The origins arrive in the order scan, multicast, point-to-point. Only the metadata
            // follows the latest update.
            var node = NodeInfo.CreateFirstProbe(Peer, AnnounceOrigin.NetworkScan, "peer", 3)
                .UpdateSuccessful(AnnounceOrigin.Multicast, "peer", 3)
                .UpdateSuccessful(AnnounceOrigin.PointToPoint, "renamed", 3);

            Assert.Equal(AnnounceOrigin.Multicast, node.Origin);
            Assert.Equal("renamed", node.LastMetadata);
        }
    }
}
