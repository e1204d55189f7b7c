/*
 * Groups the live settings for multicast announce, point-to-point announce and network scan, plus
 * an untyped metadata value. The parameterless constructor gives every section its defaults and
 * leaves the metadata null.
 */
namespace Solribex.Discovery.UdpIPv4.Configuration;

/// <summary>
/// Configuration typically changed on the air, such as live options.
/// </summary>
public sealed record VolatileUdpDiscoveryConfiguration
{
	public VolatileUdpDiscoveryConfiguration()
		: this(new VolatileMulticastAnnounceConfiguration(), new VolatilePtpAnnounceConfiguration(), new VolatileNetworkScanConfiguration())
	{
	}

	/// <summary>
	/// Unlike the section records, this constructor stores null sections as given and does not
	/// substitute defaults.
	/// </summary>
	public VolatileUdpDiscoveryConfiguration(VolatileMulticastAnnounceConfiguration multicastAnnounce,
		VolatilePtpAnnounceConfiguration ptpAnnounce,
		VolatileNetworkScanConfiguration networkScan,
		object? metadataValue = default)
	{
		MulticastAnnounce = multicastAnnounce;
		PtpAnnounce = ptpAnnounce;
		NetworkScan = networkScan;
		MetadataValue = metadataValue;
	}

	public VolatileMulticastAnnounceConfiguration MulticastAnnounce { get; init; }

	public VolatilePtpAnnounceConfiguration PtpAnnounce { get; init; }

	public VolatileNetworkScanConfiguration NetworkScan { get; init; }

	public object? MetadataValue { get; init; }
}
