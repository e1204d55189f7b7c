using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Solribex.Discovery.UdpIPv4.Configuration;
using Solribex.Discovery.UdpIPv4.DependencyInversion;
using Solribex.Discovery.UdpIPv4.Messages;
using Solribex.Infrastructure.Diagnostics;
using Solribex.Infrastructure.Serialization;
using Xunit;

// All nodes of the tests bind the same ports, so they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Solribex.Discovery.UdpIPv4.Tests
{
    /// <summary>
    /// A worker and its manager, joined by the container as a caller joins them, with every node
    /// event kept from the start.
    /// </summary>
    internal sealed class TestNode : IDisposable
    {
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        public TestNode(int numberOfProbesUntilStable = Defaults.NumberOfProbesUntilStable,
            int numberOfProbesUntilOffline = Defaults.NumberOfProbesUntilOffline)
        {
            var services = new ServiceCollection()
                .AddSingleton(new ConstantUdpDiscoveryConfiguration(
                    new ConstantMetadataConfiguration(new Utf8Serializer(), MetadataType: typeof(string)),
                    numberOfProbesUntilStable: numberOfProbesUntilStable,
                    numberOfProbesUntilOffline: numberOfProbesUntilOffline))
                .AddSingleton(new LogStorage());
            provider = new DiscoveryUdpIPv4ContainerBuilder().AddTo(services).BuildServiceProvider();
            Manager = provider.GetRequiredService<UdpDiscoveryManager>();
            Worker = provider.GetRequiredService<UdpDiscoveryWorker>();
            Nodes = Worker.WhenNodeInfoChanged.Replay();
            nodesConnection = Nodes.Connect();
        }

        /// <summary>
        /// The peer address that the test script gives to the namespace it makes; the tests send
        /// nothing outside it.
        /// </summary>
        public static string ScanPeer => Environment.GetEnvironmentVariable("DISCOVERY_TEST_SCAN_PEER")
            ?? throw new InvalidOperationException("Run the tests through test.sh, inside their network namespace.");

        public UdpDiscoveryManager Manager { get; }

        public UdpDiscoveryWorker Worker { get; }

        public IConnectableObservable<NodeInfo> Nodes { get; }

        public void Configure(Func<VolatileUdpDiscoveryConfiguration, VolatileUdpDiscoveryConfiguration> change)
        {
            Manager.SetConfiguration(change(Manager.VolatileConfiguration));
        }

        public void Start()
        {
            // Refuses to start outside the namespace that test.sh makes.
            _ = ScanPeer;
            Worker.Start();
        }

        public void Dispose()
        {
            nodesConnection.Dispose();
            provider.Dispose();
        }

        public static Socket Bind(string address, int port)
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.Bind(new IPEndPoint(IPAddress.Parse(address), port));
            return socket;
        }

        public static Socket JoinGroup()
        {
            var socket = Bind("0.0.0.0", Defaults.MulticastPort);
            socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership,
                new MulticastOption(new IPAddress(Defaults.GroupAddress), IPAddress.Any));
            return socket;
        }

        /// <summary>
        /// Sends from a socket bound at the given address to this machine's port.
        /// </summary>
        public static void Send(string fromAddress, int port, string text)
        {
            using var socket = Bind(fromAddress, 0);
            socket.SendTo(Encoding.UTF8.GetBytes(text), new IPEndPoint(IPAddress.Loopback, port));
        }

        /// <summary>
        /// Drops what arrives until the delay is over, such as announces already under way.
        /// </summary>
        public static async Task DrainAsync(Socket socket, TimeSpan delay)
        {
            await Task.Delay(delay);
            while (socket.Available > 0)
            {
                socket.Receive(new byte[1500]);
            }
        }

        /// <summary>
        /// The next datagram's text, or null when none arrives in time.
        /// </summary>
        public static async Task<string?> ReceiveAsync(Socket socket, TimeSpan timeout)
        {
            using var cancellation = new CancellationTokenSource(timeout);
            var buffer = new byte[1500];
            try
            {
                var result = await socket.ReceiveFromAsync(buffer, SocketFlags.None,
                    new IPEndPoint(IPAddress.Any, 0), cancellation.Token);
                return Encoding.UTF8.GetString(buffer, 0, result.ReceivedBytes);
            }
            catch (OperationCanceledException)
            {
                return null;
            }
        }

        private readonly ServiceProvider provider;
        private readonly IDisposable nodesConnection;
    }

    internal sealed class Utf8Serializer : Serializer
    {
        public void Serialize(Stream stream, object? value, Type type) =>
            stream.Write(Encoding.UTF8.GetBytes((string?)value ?? ""));

        public object? Deserialize(Stream stream, Type type) => new StreamReader(stream, Encoding.UTF8).ReadToEnd();
    }
}
