/*
 * Runs a real worker through TestNode and listens on sockets of its own to check the announce
 * paths. Multicast announces go to a group member, point-to-point announces go to a bound peer,
 * and the local network scan reaches the namespace peer. Each test changes the volatile
 * configuration before or after Start, and then waits for the next datagram or for its absence
 * within a time window.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Solribex.Discovery.UdpIPv4.Configuration;
using Xunit;

namespace Solribex.Discovery.UdpIPv4.Tests
{
    public class AnnounceTests
    {
        /// <summary>
        /// Serves as the multicast announce period in these tests, and the drain and silence
        /// windows are set as multiples of it.
        /// </summary>
        private static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// Replaces the whole multicast section, so enabling it also sets its period to Interval,
        /// and disabling it keeps that period.
        /// </summary>
        private static VolatileUdpDiscoveryConfiguration Multicast(VolatileUdpDiscoveryConfiguration configuration,
            bool isEnabled) =>
            configuration with { MulticastAnnounce = new VolatileMulticastAnnounceConfiguration(isEnabled, Interval) };

        [Fact]
        public async Task AGroupMemberReceivesTheMetadataAndANewValueOnTheNextAnnounce()
        {
            using var member = TestNode.JoinGroup();
            using var node = new TestNode();
            node.Configure(c => Multicast(c, true) with { MetadataValue = "alice" });
            // Subscribed before Start so that the first send's stat can be caught. The timeout
            // turns a missing send into a failed test instead of a hang.
            var sent = node.Worker.WhenMulticastSent.FirstAsync().Timeout(TestNode.Wait).ToTask();

            node.Start();

            Assert.Equal("alice", await TestNode.ReceiveAsync(member, TestNode.Wait));
            Assert.Equal(Defaults.MulticastPort, (await sent).Destination.Port);

            node.Configure(c => c with { MetadataValue = "bob" });
            // Three periods are dropped so that any announce still carrying "alice" is gone, and
            // the next datagram is expected to carry "bob".
            await TestNode.DrainAsync(member, Interval * 3);
            Assert.Equal("bob", await TestNode.ReceiveAsync(member, TestNode.Wait));
        }

        [Fact]
        public async Task TurningMulticastOffStopsItsAnnouncesAndTurningItOnResumesThem()
        {
            using var member = TestNode.JoinGroup();
            using var node = new TestNode();
            node.Configure(c => Multicast(c, true));
            node.Start();
            Assert.NotNull(await TestNode.ReceiveAsync(member, TestNode.Wait));

            node.Configure(c => Multicast(c, false));
            await TestNode.DrainAsync(member, Interval * 3);
            // Ten periods (one second) with no datagram show that the announces stopped.
            Assert.Null(await TestNode.ReceiveAsync(member, Interval * 10));

            node.Configure(c => Multicast(c, true));
            Assert.NotNull(await TestNode.ReceiveAsync(member, TestNode.Wait));
        }

        [Fact]
        public async Task StartTwiceStopAndStartAgainAnnounceOnceAtATime()
        {
            using var member = TestNode.JoinGroup();
            using var node = new TestNode();
            // The period is one second, so a second datagram within half a second would mean that
            // the second Start began another announce loop.
            node.Configure(c => c with { MulticastAnnounce = new(true, TimeSpan.FromSeconds(1)) });

            node.Start();
            node.Start();
            Assert.NotNull(await TestNode.ReceiveAsync(member, TestNode.Wait));
            Assert.Null(await TestNode.ReceiveAsync(member, Interval * 5));

            node.Worker.Stop();
            // Two seconds, or two periods, of silence after Stop show that no loop is left
            // running.
            Assert.Null(await TestNode.ReceiveAsync(member, TimeSpan.FromSeconds(2)));

            node.Start();
            Assert.NotNull(await TestNode.ReceiveAsync(member, TestNode.Wait));
            node.Worker.Dispose();
        }

        [Fact]
        public async Task PtpAddressesAreAnnouncedToAndAnEntryThatIsNoAddressCountsAsFailed()
        {
            using var peer = TestNode.Bind("127.0.0.2", Defaults.PtpPort);
            using var node = new TestNode();
            node.Configure(c => c with
            {
                MetadataValue = "alice",
                PtpAnnounce = c.PtpAnnounce with { PtpAddresses = ImmutableList.Create("127.0.0.2", "not-an-address") }
            });
            var scanned = node.Worker.WhenPtpAddressesScanned.FirstAsync().Timeout(TestNode.Wait).ToTask();

            node.Start();

            Assert.Equal("alice", await TestNode.ReceiveAsync(peer, TestNode.Wait));
            var stat = await scanned;
            // The valid address gives one send, and the entry that is not an address gives one
            // failure.
            Assert.Equal((1, 1), (stat.ScannedAddresses, stat.FailedAddresses));
        }

        [Fact]
        public async Task TheLocalNetworkIsScannedOnlyWhenEnabled()
        {
            using var peer = TestNode.Bind(TestNode.ScanPeer, Defaults.ScanPort);
            using var node = new TestNode();
            // Replay keeps every scan stat from Connect onward, so the stat of a scan that ends
            // before the await below is not lost.
            var scans = node.Worker.WhenLocalNetworkScanned.Replay();
            using var connection = scans.Connect();
            node.Configure(c => c with { MetadataValue = "alice" });

            node.Start();
            // Nothing may reach the peer before the scan is turned on, which is the default this
            // test expects.
            Assert.Null(await TestNode.ReceiveAsync(peer, TimeSpan.FromSeconds(1)));

            node.Configure(c => c with { NetworkScan = new VolatileNetworkScanConfiguration(true) });
            Assert.Equal("alice", await TestNode.ReceiveAsync(peer, TestNode.Wait));
            Assert.True((await scans.FirstAsync().Timeout(TestNode.Wait)).ScannedAddresses > 0);
        }
    }
}
