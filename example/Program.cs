// A caller of the discovery library: announces NAME, prints what it sends and finds, and stops
// when a line is entered or its input ends.
// Usage: Example NAME [--scan] [PTP-ADDRESS ...]
using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Solribex.Discovery.UdpIPv4;
using Solribex.Discovery.UdpIPv4.Configuration;
using Solribex.Discovery.UdpIPv4.DependencyInversion;
using Solribex.Infrastructure.Diagnostics;
using Solribex.Infrastructure.Serialization;

if (args.Length == 0)
{
    Console.Error.WriteLine("Usage: Example NAME [--scan] [PTP-ADDRESS ...]");
    return 2;
}

var services = new ServiceCollection()
    .AddSingleton(new ConstantUdpDiscoveryConfiguration(
        new ConstantMetadataConfiguration(new Utf8Serializer(), MetadataType: typeof(string))))
    .AddSingleton(new LogStorage());
using var provider = new DiscoveryUdpIPv4ContainerBuilder().AddTo(services).BuildServiceProvider();

var manager = provider.GetRequiredService<UdpDiscoveryManager>();
var worker = provider.GetRequiredService<UdpDiscoveryWorker>();

manager.SetConfiguration(manager.VolatileConfiguration with
{
    MetadataValue = args[0],
    PtpAnnounce = manager.VolatileConfiguration.PtpAnnounce with
    {
        PtpAddresses = args.Skip(1).Where(a => a != "--scan").ToImmutableList()
    },
    NetworkScan = manager.VolatileConfiguration.NetworkScan with { IsEnabled = args.Contains("--scan") }
});

using var nodes = worker.WhenNodeInfoChanged.Subscribe(n =>
    Console.WriteLine($"node {n.Address} {n.Origin} {n.Availability} {n.LastMetadata}"));
using var multicast = worker.WhenMulticastSent.Subscribe(s => Console.WriteLine($"multicast {s}"));
using var ptp = worker.WhenPtpAddressesScanned.Subscribe(s => Console.WriteLine($"ptp {s}"));
using var scan = worker.WhenLocalNetworkScanned.Subscribe(s => Console.WriteLine($"scan {s}"));

worker.Start();
Console.ReadLine();
worker.Stop();
worker.Dispose();
return 0;

/// <summary>
/// The node's name as UTF-8 text; no value is sent as empty text.
/// </summary>
internal sealed class Utf8Serializer : Serializer
{
    public void Serialize(Stream stream, object? value, Type type) =>
        stream.Write(Encoding.UTF8.GetBytes((string?)value ?? ""));

    public object? Deserialize(Stream stream, Type type) => new StreamReader(stream, Encoding.UTF8).ReadToEnd();
}
