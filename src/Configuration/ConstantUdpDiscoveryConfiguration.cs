/*
 * Holds the settings that stay fixed for the protocol's lifetime: the required metadata section,
 * the multicast, point-to-point scan and network scan sections, and the two probe counts. Any
 * section left null is built from Defaults, so none of the section properties is null after
 * construction.
 */
using Solribex.Validation;

namespace Solribex.Discovery.UdpIPv4.Configuration;

/// <summary>
/// Configuration typically known ahead of time, before the program starts.
/// </summary>
public sealed record ConstantUdpDiscoveryConfiguration
{
	public ConstantUdpDiscoveryConfiguration(ConstantMetadataConfiguration metadata,
		ConstantMulticastConfiguration? multicast = null,
		ConstantPtpScanConfiguration? ptpScan = null,
		ConstantNetworkScanConfiguration? networkScan = null,
		int numberOfProbesUntilStable = Defaults.NumberOfProbesUntilStable,
		int numberOfProbesUntilOffline = Defaults.NumberOfProbesUntilOffline)
	{
		// Metadata is the one section with no default to fall back on.
		Requires.NotNull(metadata);

		Metadata = metadata;
		Multicast = multicast ?? new ConstantMulticastConfiguration(null, Defaults.MulticastPort, Defaults.MulticastHopLimit);
		PtpScan = ptpScan ?? new ConstantPtpScanConfiguration(Defaults.PtpPort);
		NetworkScan = networkScan ?? new ConstantNetworkScanConfiguration(Defaults.ScanPort, Defaults.MaximumNodesPerNetworkScan);

		// The probe counts are stored as given, with no range check, and default to 3 each.
		NumberOfProbesUntilStable = numberOfProbesUntilStable;
		NumberOfProbesUntilOffline = numberOfProbesUntilOffline;
	}

	public ConstantMulticastConfiguration Multicast { get; }

	public ConstantPtpScanConfiguration PtpScan { get; }

	public ConstantNetworkScanConfiguration NetworkScan { get; }

	public ConstantMetadataConfiguration Metadata { get; }

	public int NumberOfProbesUntilStable { get; }

	public int NumberOfProbesUntilOffline { get; }
}
