using Solribex.Discovery.UdpIPv4.Configuration;

namespace Solribex.Discovery.UdpIPv4;

/// <summary>
/// Manages the configuration of the discovery worker and its related workers.
/// </summary>
public interface UdpDiscoveryManager
{
	/// <summary>
	/// Gets the constant configuration used by the Worker.
	/// </summary>
	ConstantUdpDiscoveryConfiguration ConstantConfiguration { get; }

	/// <summary>
	/// Gets the volatile configuration used by the Worker.
	/// </summary>
	VolatileUdpDiscoveryConfiguration VolatileConfiguration { get; }

	/// <summary>
	/// Sets the volatile configuration used by the Worker.
	/// </summary>
	void SetConfiguration(VolatileUdpDiscoveryConfiguration newConfiguration);
}
