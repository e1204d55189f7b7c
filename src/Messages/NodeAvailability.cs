namespace Solribex.Discovery.UdpIPv4.Messages;

/// <summary>
/// Defines the availability of a node based on its activities over the preconfigured announce period.
/// </summary>
public enum NodeAvailability
{
	/// <summary>
	/// The node has disconnected or otherwise became unavailable.
	/// </summary>
	Offline,

	/// <summary>
	/// A node announce has been received which needs to be validated with additional announces before it considered stable.
	/// </summary>
	Probing,

	/// <summary>
	/// The node has made enough reachability to be considered stable.
	/// </summary>
	Stable,

	/// <summary>
	/// The node has made enough reachability attempts, but it has been considered unreliable due to its connection instability.
	/// </summary>
	Unstable,
}
