/*
 * Live settings for scanning the local network. They are disabled by default and use a 5000 ms
 * polling interval when none is given.
 */
using System;

namespace Solribex.Discovery.UdpIPv4.Configuration;

/// <summary>
/// Options for scanning local nodes.
/// </summary>
public sealed record VolatileNetworkScanConfiguration
{
	public VolatileNetworkScanConfiguration(bool isEnabled = Defaults.IsLocalNetworkScanEnabled, TimeSpan? pollingInterval = null)
	{
		IsEnabled = isEnabled;
		PollingInterval = pollingInterval ?? TimeSpan.FromMilliseconds(Defaults.NetworkScanPollingInterval);
	}

	public bool IsEnabled { get; init; }

	public TimeSpan PollingInterval { get; init; }
}
