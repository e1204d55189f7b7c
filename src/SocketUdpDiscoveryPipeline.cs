/*
 * Wires up UDP discovery: sockets are created from the constant configuration and paired with each
 * configuration update into a full session. That session feeds a sender side and a receiver side.
 * The sender side runs multicast announces, point-to-point scans and local network scans on their
 * own polling intervals, skipping a tick while the previous run is busy. The receiver side listens
 * for packets from each origin, turns them into node info and periodically collects stale nodes.
 * Nothing runs until Subscribe attaches the observers and connects the shared socket stream.
 */
using System;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Solribex.Discovery.UdpIPv4.Configuration;
using Solribex.Discovery.UdpIPv4.Initialization;
using Solribex.Discovery.UdpIPv4.Messages;
using Solribex.Discovery.UdpIPv4.Scan;
using Solribex.Discovery.UdpIPv4.Server;
using Solribex.Discovery.UdpIPv4.Session;
using Solribex.Infrastructure.Diagnostics;

namespace Solribex.Discovery.UdpIPv4
{
    internal sealed class SocketUdpDiscoveryPipeline
    {
        /// <summary>
        /// Published so that socket creation happens once, and only after Connect in Subscribe,
        /// however many branches consume it.
        /// </summary>
        private readonly IConnectableObservable<FullSession> socketStream;
        private readonly IObservable<MulticastSendStat> multicastSentStream;
        private readonly IObservable<PtpScanStat> ptpScanStream;
        private readonly IObservable<LocalNetworkScanStat> netScanStream;
        private readonly IObservable<NodeInfo> incomingPacketStream;

        public SocketUdpDiscoveryPipeline(LogStorage logStorage,
            UdpDiscoveryConfigurationProvider configurationProvider)
        {
            // CombineLatest emits a new FullSession on every configuration change once both the
            // socket stream and the configuration stream have produced a value.
            socketStream = Observable
                .Return(new InitialSession(configurationProvider.ConstantConfiguration, logStorage))
                .SelectMany(UdpSocketsFactory.Create)
                .CombineLatest(configurationProvider.WhenConfigurationChanges, FullSession.Create)
                .Publish();

            // RefCount(3) delays the shared subscription until the three sender branches below
            // have subscribed, so none of them misses the first session.
            var sessions = socketStream.Select(SenderSession.Create)
                .Publish()
                .RefCount(3);

            // RepeatPeriodically restarts the tick schedule on each new session, and the filters
            // are checked again on every tick. SelectManyFirst drops ticks while an announce is
            // still running.
            multicastSentStream = sessions
                .RepeatPeriodically(s => s.VolatileConfiguration.MulticastAnnounce.PollingInterval)
                .Where(s => s.VolatileConfiguration.MulticastAnnounce.IsEnabled)
                .Where(_ => NetworkInterface.GetIsNetworkAvailable())
                .SelectManyFirst(MulticastAnnouncer.Create);

            ptpScanStream = sessions
                .RepeatPeriodically(s => s.VolatileConfiguration.PtpAnnounce.PollingInterval)
                .Where(s => !s.VolatileConfiguration.PtpAnnounce.PtpAddresses.IsEmpty)
                .Where(_ => NetworkInterface.GetIsNetworkAvailable())
                .SelectManyFirst(PtpScanner.Create);

            netScanStream = sessions
                .RepeatPeriodically(s => s.VolatileConfiguration.NetworkScan.PollingInterval)
                .Where(s => s.VolatileConfiguration.NetworkScan.IsEnabled)
                .Where(_ => NetworkInterface.GetIsNetworkAvailable())
                .SelectManyFirst(LocalNetworkScanner.Create);

            // Switch disposes the previous receiver pipeline when a configuration change produces
            // a new session.
            incomingPacketStream = socketStream
                .Select(ReceiverSession.Create)
                .Select(UpdateNodesPipeline)
                .Switch();
        }

        public IDisposable Subscribe(
            IObserver<MulticastSendStat> multicastSentObserver,
            IObserver<PtpScanStat> ptpScanObserver,
            IObserver<LocalNetworkScanStat> localNetworkScanObserver,
            IObserver<NodeInfo> nodeInfoObserver)
        {
            var container = new DisposableContainer(8);
            container.Add(multicastSentStream.Subscribe(multicastSentObserver));
            container.Add(ptpScanStream.Subscribe(ptpScanObserver));
            container.Add(netScanStream.Subscribe(localNetworkScanObserver));
            container.Add(incomingPacketStream.Subscribe(nodeInfoObserver));
            // Connect comes last so that every observer, including the three RefCount waits for,
            // is subscribed before sockets are created and the first session flows.
            container.Add(socketStream.Connect());

            return container;
        }

        private static IObservable<NodeInfo> UpdateNodesPipeline(ReceiverSession session)
        {
            // Only multicast and network scan receiving can be switched off, while point-to-point
            // packets are always received and always cleaned up.
            var announceMulticast = session.VolatileConfiguration.MulticastAnnounce.IsEnabled;
            var announceNetworkScan = session.VolatileConfiguration.NetworkScan.IsEnabled;
            var mulCleanup = session.VolatileConfiguration.MulticastAnnounce.PollingInterval;
            var nwCleanup = session.VolatileConfiguration.NetworkScan.PollingInterval;
            var p2pCleanup = session.VolatileConfiguration.PtpAnnounce.PollingInterval;

            var multicastNodes = announceMulticast
                ? UdpReceiver.ObservePacketsFrom(session, AnnounceOrigin.Multicast)
                : Observable.Empty<ReceivedPacketSession>();
            // Stale-node collection runs at once and then every polling interval of its origin,
            // for example every 5 s for a 5 s interval. Switch abandons an unfinished collection
            // when the next tick starts a new one.
            var multicastChangeStream = !announceMulticast
                ? Observable.Empty<NodeInfo>()
                : Observable
                    .Return(session)
                    .CombineLatest(
                        Observable.Timer(
                            TimeSpan.Zero,
                            mulCleanup),
                        (l, _) => l)
                    .Select(s => StaledNodesPipeline.CollectFrom(
                        s, AnnounceOrigin.Multicast))
                    .Switch();

            var netScanNodes = announceNetworkScan
                ? UdpReceiver.ObservePacketsFrom(session, AnnounceOrigin.NetworkScan)
                : Observable.Empty<ReceivedPacketSession>();
            var netScanChangeStream = !announceNetworkScan
                ? Observable.Empty<NodeInfo>()
                : Observable
                    .Return(session)
                    .CombineLatest(
                        Observable.Timer(
                            TimeSpan.Zero,
                            nwCleanup),
                        (l, _) => l)
                    .Select(s => StaledNodesPipeline.CollectFrom(
                        s, AnnounceOrigin.NetworkScan))
                    .Switch();

            var point2pointNodes = UdpReceiver.ObservePacketsFrom(session, AnnounceOrigin.PointToPoint);
            var point2pointChangeStream = Observable
                .Return(session)
                .CombineLatest(
                    Observable.Timer(
                        TimeSpan.Zero,
                        p2pCleanup),
                    (l, _) => l)
                .Select(s => StaledNodesPipeline.CollectFrom(
                    s, AnnounceOrigin.PointToPoint))
                .Switch();

            // Packets from all origins are merged before deserialization, and SelectMany flattens
            // what UpdateAvailability returns for each packet. Stale-node updates join the same
            // output stream.
            return Observable.Merge(
                multicastNodes.Merge(point2pointNodes).Merge(netScanNodes).SelectMany(PacketDeserializer.UpdateAvailability),
                multicastChangeStream,
                point2pointChangeStream,
                netScanChangeStream
            );
        }
    }
}
