/*
 * Live point-to-point announce settings: a polling interval that defaults to 1000 ms and a list of
 * target addresses.
 */
using System;
using System.Collections.Immutable;

namespace Solribex.Discovery.UdpIPv4.Configuration;

/// <summary>
/// Options for scanning point-to-point announces of nodes.
/// </summary>
public sealed record VolatilePtpAnnounceConfiguration
{
	public VolatilePtpAnnounceConfiguration(TimeSpan? pollingInterval = null)
	{
		PollingInterval = pollingInterval ?? TimeSpan.FromMilliseconds(Defaults.PtpAnnouncePollingInterval);

		// The constructor takes no addresses, so the list starts empty and is filled through an
		// initializer or a with expression.
		PtpAddresses = ImmutableList.Create<string>();
	}

	public ImmutableList<string> PtpAddresses { get; init; }

	public TimeSpan PollingInterval { get; init; }
}
