using System;

namespace Solribex.Discovery.UdpIPv4.Configuration;

/// <summary>
/// Service that provides the discovery configuration to the various processes running.
/// </summary>
internal interface UdpDiscoveryConfigurationProvider
{
	/// <summary>
	/// Gets the configuration the protocol has been configured with.
	/// </summary>
	ConstantUdpDiscoveryConfiguration ConstantConfiguration { get; }

	/// <summary>
	/// Gets an observable which contains the latest configuration set on the protocol.
	/// </summary>
	IObservable<VolatileUdpDiscoveryConfiguration> WhenConfigurationChanges { get; }
}
