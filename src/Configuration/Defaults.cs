/*
 * Fallback values that the configuration constructors use when a caller omits an argument or
 * passes null.
 */
using System;

namespace Solribex.Discovery.UdpIPv4.Configuration;

internal static class Defaults
{
	public static ReadOnlySpan<byte> GroupAddress => new byte[] { 224, 0, 0, 98 };

	public const bool IsMulticastEnabled = true;
	public const bool IsLocalNetworkScanEnabled = false;

	/// <summary>
	/// The three channels use consecutive ports, 16320 to 16322, one port each.
	/// </summary>
	public const ushort MulticastPort = 16320;
	public const ushort PtpPort = 16321;
	public const ushort ScanPort = 16322;
	public const int MaximumNodesPerNetworkScan = 256;

	/// <summary>
	/// Intervals are in milliseconds; the constructors turn them into TimeSpan values with
	/// TimeSpan.FromMilliseconds.
	/// </summary>
	public const int MulticastAnnouncePollingInterval = 500;
	public const int PtpAnnouncePollingInterval = 1000;
	public const int NetworkScanPollingInterval = 5000;

	public const int BufferSize = 1500;
	public const int MulticastHopLimit = 1;

	public const int NumberOfProbesUntilStable = 3;
	public const int NumberOfProbesUntilOffline = 3;

	public static readonly Type MetadataType = typeof(byte);
}
