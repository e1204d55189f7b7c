namespace Solribex.Discovery.UdpIPv4.Messages;

/// <summary>
/// Specifies the origin of an announce.
/// </summary>
public enum AnnounceOrigin
{
	/// <summary>
	/// The origin is unknown, this is the default announce origin.
	/// </summary>
	Unknown,

	/// <summary>
	/// The announce was made from a discovered multicast packet.
	/// </summary>
	Multicast,

	/// <summary>
	/// The announce was made from a point-to-point scan.
	/// </summary>
	PointToPoint,

	/// <summary>
	/// The announce was made from a local network scan.
	/// </summary>
	NetworkScan,
}
