/*
 * Keeps the fixed configuration and a stream of live settings. A BehaviorSubject holds the current
 * volatile configuration, starting from an all-defaults instance; SetConfiguration replaces it,
 * and WhenConfigurationChanges publishes it read-only.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Solribex.Validation;

namespace Solribex.Discovery.UdpIPv4.Configuration;

/// <summary>
/// Manages the protocol configuration.
/// </summary>
internal sealed class UdpDiscoveryConfigurationService : UdpDiscoveryManager, UdpDiscoveryConfigurationProvider, IDisposable
{
	/// <summary>
	/// A BehaviorSubject always holds a value, so each new subscriber first receives the latest
	/// configuration, and VolatileConfiguration can read it synchronously.
	/// </summary>
	private readonly BehaviorSubject<VolatileUdpDiscoveryConfiguration> cfgChangesSubject;

	/// <summary>
	/// Initializes a new instance of the <see cref="UdpDiscoveryConfigurationService"/> class.
	/// </summary>
	public UdpDiscoveryConfigurationService(ConstantUdpDiscoveryConfiguration workerConfiguration)
	{
		this.ConstantConfiguration = workerConfiguration;

		cfgChangesSubject = new(new VolatileUdpDiscoveryConfiguration());
	}

	/// <inheritdoc />
	public ConstantUdpDiscoveryConfiguration ConstantConfiguration { get; }

	/// <inheritdoc />
	public VolatileUdpDiscoveryConfiguration VolatileConfiguration => cfgChangesSubject.Value;

	/// <inheritdoc />
	public IObservable<VolatileUdpDiscoveryConfiguration> WhenConfigurationChanges => cfgChangesSubject.AsObservable();

	/// <inheritdoc />
	public void SetConfiguration(VolatileUdpDiscoveryConfiguration newConfiguration)
	{
		Requires.NotNull(newConfiguration);

		// This both updates the stored value and notifies every current subscriber.
		cfgChangesSubject.OnNext(newConfiguration);
	}

	/// <inheritdoc />
	public void Dispose()
	{
		// After disposal, reading VolatileConfiguration or calling SetConfiguration throws
		// ObjectDisposedException.
		cfgChangesSubject.Dispose();
	}
}
