namespace Solribex.Discovery.UdpIPv4.Scan
{
    /// <summary>
    /// One pass over the local subnets, so a caller can see how far the scan reached.
    /// </summary>
    public sealed record LocalNetworkScanStat(int ScannedAddresses, int FailedAddresses);
}
