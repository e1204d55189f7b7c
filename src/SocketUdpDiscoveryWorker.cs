/*
 * Owns one pipeline subscription and republishes the pipeline's outputs through four subjects
 * created in the constructor, so observers can subscribe before Start is called. Start, Stop and
 * Dispose coordinate through a lock on subscriptionGate. The current subscription is swapped out
 * while the lock is held and disposed after it is released. Dispose also tears down the subjects
 * themselves.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Solribex.Discovery.UdpIPv4.Configuration;
using Solribex.Discovery.UdpIPv4.Messages;
using Solribex.Discovery.UdpIPv4.Scan;
using Solribex.Domain.Application.Workers;
using Solribex.Infrastructure.Diagnostics;

namespace Solribex.Discovery.UdpIPv4
{
    internal sealed class SocketUdpDiscoveryWorker : UdpDiscoveryWorker
    {
        public SocketUdpDiscoveryWorker(
            LogStorage logStorage,
            UdpDiscoveryConfigurationProvider configurationProvider)
        {
            pipeline = new SocketUdpDiscoveryPipeline(logStorage, configurationProvider);
            subscriptionGate = new object();
            nodeInfoChangedSubject = new Subject<NodeInfo>();
            multicastSentSubject = new Subject<MulticastSendStat>();
            ptpScanSubject = new Subject<PtpScanStat>();
            localNetScanSubject = new Subject<LocalNetworkScanStat>();
        }

        /// <summary>
        /// AsObservable hides the Subject, so callers can only observe and cannot push values into
        /// it.
        /// </summary>
        public IObservable<NodeInfo> WhenNodeInfoChanged => nodeInfoChangedSubject.AsObservable();

        public IObservable<MulticastSendStat> WhenMulticastSent => multicastSentSubject.AsObservable();

        public IObservable<PtpScanStat> WhenPtpAddressesScanned => ptpScanSubject.AsObservable();

        public IObservable<LocalNetworkScanStat> WhenLocalNetworkScanned => localNetScanSubject.AsObservable();


        public void Start()
        {
            lock (subscriptionGate)
            {
                // Calling Start while a subscription already exists does nothing, so repeated
                // Start calls never create a second pipeline run.
                if (pipelineSubscription != null)
                {
                    return;
                }

                // The subjects act as the pipeline's observers, so everything the pipeline
                // produces is forwarded to subscribers of the four public streams.
                pipelineSubscription = pipeline.Subscribe(
                    multicastSentSubject,
                    ptpScanSubject,
                    localNetScanSubject,
                    nodeInfoChangedSubject);
            }
        }

        public void Stop()
        {
            IDisposable subscription;

            // The reference is taken and cleared while holding the lock, but disposed outside it,
            // so teardown runs without holding subscriptionGate.
            lock (subscriptionGate)
            {
                // Stop without a running subscription is a no-op, so it may be called repeatedly.
                if (pipelineSubscription == null)
                {
                    return;
                }
                else
                {
                    subscription = pipelineSubscription;
                    pipelineSubscription = null;
                }
            }

            subscription.Dispose();
        }

        public void Dispose()
        {
            IDisposable? subscription;

            // Unlike Stop, this runs whether or not a subscription exists; a null reference is
            // simply skipped below.
            lock (subscriptionGate)
            {
                subscription = pipelineSubscription;
                pipelineSubscription = null;
            }

            // The pipeline subscription is disposed before the subjects, so the pipeline stops
            // feeding them before they are torn down.
            subscription?.Dispose();

            ptpScanSubject.Dispose();
            localNetScanSubject.Dispose();
            multicastSentSubject.Dispose();
            nodeInfoChangedSubject.Dispose();
        }




        private readonly SocketUdpDiscoveryPipeline pipeline;
        private readonly Subject<NodeInfo> nodeInfoChangedSubject;
        private readonly Subject<MulticastSendStat> multicastSentSubject;
        private readonly Subject<PtpScanStat> ptpScanSubject;
        private readonly Subject<LocalNetworkScanStat> localNetScanSubject;
        private readonly object subscriptionGate;
        /// <summary>
        /// Null means the pipeline is not running; the field is only read or written while holding
        /// subscriptionGate.
        /// </summary>
        private IDisposable? pipelineSubscription;
    }
}
