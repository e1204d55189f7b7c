using System;
using Solribex.Discovery.UdpIPv4.Messages;
using Solribex.Discovery.UdpIPv4.Scan;
using Solribex.Domain.Application.Workers;

namespace Solribex.Discovery.UdpIPv4;

/// <summary>
/// Worker for the UDP IPv4 discovery protocol.
/// </summary>
public interface UdpDiscoveryWorker : Worker, IDisposable
{
	/// <summary>
	/// Fires when a node information is changed from the previous one with the same unique ID.
	/// </summary>
	IObservable<NodeInfo> WhenNodeInfoChanged { get; }

	/// <summary>
	/// Fires when packets have been multicasted to the nodes.
	/// </summary>
	IObservable<MulticastSendStat> WhenMulticastSent { get; }

	/// <summary>
	/// Fires when a scan has been completed towards preconfigured addresses.
	/// </summary>
	IObservable<PtpScanStat> WhenPtpAddressesScanned { get; }

	/// <summary>
	/// Fires when a local network scan has been completed.
	/// </summary>
	IObservable<LocalNetworkScanStat> WhenLocalNetworkScanned { get; }
}
