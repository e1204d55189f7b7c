/*
 * Live multicast announce settings. They are enabled by default and use a 500 ms polling interval
 * when none is given.
 */
using System;

namespace Solribex.Discovery.UdpIPv4.Configuration;

/// <summary>
/// Options for multicast announces of nodes.
/// </summary>
public sealed record VolatileMulticastAnnounceConfiguration
{
	public VolatileMulticastAnnounceConfiguration(bool isEnabled = Defaults.IsMulticastEnabled, TimeSpan? pollingInterval = null)
	{
		IsEnabled = isEnabled;
		// A null interval means the default, so a zero interval must be passed explicitly.
		PollingInterval = pollingInterval ?? TimeSpan.FromMilliseconds(Defaults.MulticastAnnouncePollingInterval);
	}

	public bool IsEnabled { get; init; }

	public TimeSpan PollingInterval { get; init; }
}
