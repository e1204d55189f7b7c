/*
 * Starts a real worker and sends datagrams to its ports from sockets bound at loopback addresses.
 * It then checks the NodeInfo events that the worker reports through TestNode's replayed stream.
 */
using System;
using System.Net;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Solribex.Discovery.UdpIPv4.Configuration;
using Solribex.Discovery.UdpIPv4.Messages;
using Xunit;

namespace Solribex.Discovery.UdpIPv4.Tests
{
    public class ReceiveTests
    {
        private static readonly IPAddress Peer = IPAddress.Parse("127.0.0.2");

        [Fact]
        public async Task APeerIsReportedWithItsAddressOriginAndMetadata()
        {
            using var node = new TestNode();
            node.Start();

            TestNode.Send("127.0.0.2", Defaults.PtpPort, "bob");
            // Nodes replays every event from the TestNode's construction, so Skip(1) below gets
            // the event caused by the second datagram.
            var first = await node.Nodes.FirstAsync().Timeout(TestNode.Wait);
            TestNode.Send("127.0.0.2", Defaults.MulticastPort, "bob");
            var second = await node.Nodes.Skip(1).FirstAsync().Timeout(TestNode.Wait);

            Assert.Equal((Peer, AnnounceOrigin.PointToPoint, "bob", NodeAvailability.Probing),
                (first.Address, first.Origin, first.LastMetadata, first.Availability));
            // The second datagram arrives on the multicast port, so the reported origin becomes
            // Multicast while the node is still probing.
            Assert.Equal((Peer, AnnounceOrigin.Multicast, NodeAvailability.Probing),
                (second.Address, second.Origin, second.Availability));
        }

        [Fact]
        public async Task TheMachinesOwnDatagramsGiveNoNode()
        {
            using var node = new TestNode();
            node.Configure(c => c with { MulticastAnnounce = new(true, TimeSpan.FromMilliseconds(100)) });
            node.Start();

            TestNode.Send("127.0.0.1", Defaults.PtpPort, "self");
            TestNode.Send("127.0.0.2", Defaults.PtpPort, "bob");
            // All events of one second are collected, so a node that appeared late would still be
            // caught.
            var nodes = await node.Nodes.TakeUntil(DateTimeOffset.Now.AddSeconds(1)).ToList();

            Assert.Equal(Peer, Assert.Single(nodes).Address);
        }

        [Fact]
        public async Task APeerThatFallsSilentTurnsUnstableThenOffline()
        {
            // A stable threshold of one makes the first datagram enough for Stable, and an offline
            // threshold of two keeps the run short.
            using var node = new TestNode(numberOfProbesUntilStable: 1, numberOfProbesUntilOffline: 2);
            node.Configure(c => c with { PtpAnnounce = new(TimeSpan.FromMilliseconds(50)) });
            node.Start();

            TestNode.Send("127.0.0.2", Defaults.PtpPort, "bob");
            // DistinctUntilChanged drops repeated events that keep the same availability, and
            // Take(3) completes the list on the third distinct state.
            var availabilities = await node.Nodes.Select(n => n.Availability).DistinctUntilChanged()
                .Take(3).ToList().Timeout(TestNode.Wait);

            Assert.Equal(new[] { NodeAvailability.Stable, NodeAvailability.Unstable, NodeAvailability.Offline },
                availabilities);
        }

        [Fact]
        public async Task APeerIsStillReportedAfterANewConfiguration()
        {
            using var node = new TestNode();
            node.Start();
            // The configuration changes after Start, and receiving must go on for the peer to
            // still be reported.
            node.Configure(c => c with { MetadataValue = "alice" });

            TestNode.Send("127.0.0.2", Defaults.PtpPort, "bob");

            Assert.Equal(Peer, (await node.Nodes.FirstAsync().Timeout(TestNode.Wait)).Address);
        }
    }
}
