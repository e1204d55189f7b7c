namespace Solribex.Discovery.UdpIPv4.Scan
{
    /// <summary>
    /// One pass over the configured point-to-point addresses; an entry that is not an IPv4 address
    /// counts as failed.
    /// </summary>
    public sealed record PtpScanStat(int ScannedAddresses, int FailedAddresses);
}
