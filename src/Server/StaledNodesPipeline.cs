/*
 * On each subscription, the whole node-tracking dictionary is swept once. Entries of the given
 * origin whose timestamp is older than two polling intervals are marked missing, and the updated
 * entries are emitted before completing. All work runs synchronously inside Subscribe, so the
 * returned disposable has nothing to cancel.
 */
using System;
using System.Collections.Concurrent;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solribex.Discovery.UdpIPv4.Messages;
using Solribex.Discovery.UdpIPv4.Session;

namespace Solribex.Discovery.UdpIPv4.Server
{
    internal static class StaledNodesPipeline
    {
        public static IObservable<NodeInfo> CollectFrom(ReceiverSession session, AnnounceOrigin origin)
        {
            return Observable.Create<NodeInfo>(o => UpdateAvailability(o, origin, session));
        }

        private static IDisposable UpdateAvailability(IObserver<NodeInfo> observer,
            AnnounceOrigin origin, ReceiverSession session)
        {
            var now = DateTimeOffset.Now;

            var nodeTracking = session.NodeTracking;
            var numberOfProbesUntilOffline = session.ConstantConfiguration.NumberOfProbesUntilOffline;

            // Each origin has its own polling interval in the volatile configuration; any other
            // value goes to Throws.IncompleteMatches.
            var pollInterval = origin switch
            {
                AnnounceOrigin.Multicast => session.VolatileConfiguration.MulticastAnnounce.PollingInterval,
                AnnounceOrigin.PointToPoint => session.VolatileConfiguration.PtpAnnounce.PollingInterval,
                AnnounceOrigin.NetworkScan => session.VolatileConfiguration.NetworkScan.PollingInterval,

                var value => Throws.IncompleteMatches<TimeSpan>(value)
            };

            // The cutoff is two polling intervals before now. For example, with a 5 s interval the
            // cutoff is 10 s ago, and entries stamped later than that are skipped.
            var staledAfter = now - (pollInterval + pollInterval);
            
            foreach (var (address, state) in nodeTracking)
            {
                if (state.Origin != origin || state.Timestamp > staledAfter)
                {
                    continue;
                }

                var updatedState = state.UpdateMissing(now, numberOfProbesUntilOffline);
                // TryUpdate only succeeds if the entry still equals the snapshot. If a packet
                // updated the node meanwhile, nothing is changed or emitted for that address.
                if (nodeTracking.TryUpdate(address, updatedState, state))
                {
                    observer.OnNext(updatedState);
                }
            }

            observer.OnCompleted();

            return Disposable.Empty;
        }
    }
}
