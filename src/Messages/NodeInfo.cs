using System;
using System.Net;

namespace Solribex.Discovery.UdpIPv4.Messages {
    /// <summary>
    /// Represents a node in the network with information of its availability state. This is thread safe.
    /// </summary>
    /// <param name="Address">The IP of this node sending the message.</param>
    /// <param name="Origin">The event that caused the creation of this node.</param>
    /// <param name="Availability">The availability state of the node.</param>
    /// <param name="Timestamp">The timestamp at which the message was created.</param>
    /// <param name="AvailabilityTimestamp">
    /// The timestamp at which the current availability state has been set.
    /// This does not refresh when the availability remains at the same state.
    /// </param>
    /// <param name="ConsecutiveSuccessfulProbes">
    /// The amount of consecutive probes that were successful since the last unsuccessful one.
    /// </param>
    /// <param name="ConsecutiveFailedProbes">
    /// The amount of consecutive probes that failed since the last successful one.
    /// </param>
    public sealed record NodeInfo {
        /// <summary>
        /// The IP of this node sending the message.
        /// </summary>
        public IPAddress Address { get; }

        /// <summary>
        /// The event that caused the creation of this node.
        /// </summary>
        public AnnounceOrigin Origin { get; private init; }

        /// <summary>
        /// The availability state of the node.
        /// </summary>
        public NodeAvailability Availability { get; private init; }

        /// <summary>
        /// The timestamp at which the message was created.
        /// </summary>
        public DateTimeOffset Timestamp { get; private init; }

        /// <summary>
        /// The timestamp at which the current availability state has been set.
        /// Will always be at least as old as <see cref="Timestamp"/>.
        /// </summary>
        public DateTimeOffset AvailabilityTimestamp { get; private init; }

        /// <summary>
        /// The last received metadata from this node.
        /// </summary>
        public object LastMetadata { get; private init; }

        /// <summary>
        /// The amount of consecutive probes that were successful since the last unsuccessful one.
        /// </summary>
        public int ConsecutiveSuccessfulProbes {
            // The single signed field stores both counters: a positive value counts successes, a
            // negative value counts failures, so only one of the two getters ever returns a
            // non-zero value.
            get => consecutiveProbes > 0
                ? consecutiveProbes : 0;

            // Setting the success count overwrites any failure streak, because both share one
            // field.
            private init => consecutiveProbes = value;
        }

        /// <summary>
        /// The amount of consecutive probes that failed since the last successful one.
        /// </summary>
        public int ConsecutiveFailedProbes {
            // A failure streak of 3 is stored as -3 and read back here as 3.
            get => consecutiveProbes < 0
                ? consecutiveProbes * -1 : 0;

            // Stored negated so that setting, for example, 2 failures leaves -2 in the field and
            // resets the success streak.
            private init => consecutiveProbes = value * -1;
        }

        /// <summary>
        /// Calculates the amount of time that has elapsed since <see cref="AvailabilityTimestamp"/>.
        /// </summary>
        public TimeSpan AvailabilityInterval => Timestamp - AvailabilityTimestamp;

        /// <summary>
        /// Sign encodes which streak is running; zero only arises if an initializer sets a count of
        /// zero.
        /// </summary>
        private readonly int consecutiveProbes;

        private NodeInfo(
            IPAddress address, AnnounceOrigin origin,
            NodeAvailability availability, DateTimeOffset timestamp,
            object lastMetadata) {

            Address = address;
            Origin = origin;
            Availability = availability;
            Timestamp = timestamp;
            LastMetadata = lastMetadata;
            AvailabilityTimestamp = timestamp;
            // Every node starts with one success, because it is created from a received probe.
            ConsecutiveSuccessfulProbes = 1;
        }


        /// <summary>
        /// Creates a new node with information.
        /// </summary>
        /// <param name="address">The IP of this node sending the message.</param>
        /// <param name="origin">The event that caused the creation of this node.</param>
        /// <param name="metadata">The metadata this node contained.</param>
        /// <param name="numberOfProbesUntilStable">
        /// The number of successful consecutive probes until a node is classified
        /// as <see cref="NodeAvailability.Stable"/> for the first time.
        /// </param>
        internal static NodeInfo CreateFirstProbe(IPAddress address, AnnounceOrigin origin, object metadata,
                                                  int numberOfProbesUntilStable) {

            // With a threshold of 1 the first probe already counts as enough, so the node skips
            // the Probing state.
            var availability = numberOfProbesUntilStable == 1
                ? NodeAvailability.Stable
                : NodeAvailability.Probing;

            // Timestamp and AvailabilityTimestamp start equal, so AvailabilityInterval begins at
            // zero.
            return new NodeInfo(address, origin, availability, DateTimeOffset.Now, metadata);
        }

        /// <summary>
        /// Updates the information about this node by returning a new object to be pushed
        /// reactively.
        /// </summary>
        /// <param name="origin">The event that is causing this update.</param>
        /// <param name="metadata">The metadata received from the remote node.</param>
        /// <param name="numberOfProbesUntilStable">
        /// The number of successful consecutive probes until a node is classified
        /// as <see cref="NodeAvailability.Stable"/> for the first time.
        /// </param>
        /// <returns>A new object with updated state.</returns>
        internal NodeInfo UpdateSuccessful(AnnounceOrigin origin, object metadata, int numberOfProbesUntilStable) {
            // Only transitions that change Availability also reset AvailabilityTimestamp; the
            // other branches keep it so AvailabilityInterval keeps growing.
            var now = DateTimeOffset.Now;

            // Only keep the minimum AnnounceOrigin we get from any probe.
            var announceOrigin = origin < Origin
                ? origin : Origin;

            // Setting ConsecutiveSuccessfulProbes from the getter turns any failure streak into a
            // fresh success count. With a threshold of 3, Probing goes 1 to 2 and becomes Stable
            // on the third probe, storing 3.
            return Availability switch {
                NodeAvailability.Offline when numberOfProbesUntilStable == 1 => this with {
                    Origin = announceOrigin,
                    Availability = NodeAvailability.Stable,
                    Timestamp = now,
                    AvailabilityTimestamp = now,
                    ConsecutiveSuccessfulProbes = 1,
                    LastMetadata = metadata
                },

                NodeAvailability.Offline => this with {
                    Origin = announceOrigin,
                    Availability = NodeAvailability.Probing,
                    Timestamp = now,
                    AvailabilityTimestamp = now,
                    ConsecutiveSuccessfulProbes = 1,
                    LastMetadata = metadata
                },

                NodeAvailability.Probing =>
                    ConsecutiveSuccessfulProbes + 1 < numberOfProbesUntilStable
                        ? this with {
                            Origin = announceOrigin,
                            Timestamp = now,
                            ConsecutiveSuccessfulProbes = ConsecutiveSuccessfulProbes + 1,
                            LastMetadata = metadata
                        }
                        : this with {
                            Origin = announceOrigin,
                            Availability = NodeAvailability.Stable,
                            Timestamp = now,
                            AvailabilityTimestamp = now,
                            ConsecutiveSuccessfulProbes = ConsecutiveSuccessfulProbes + 1,
                            LastMetadata = metadata
                        },

                NodeAvailability.Stable => this with {
                    Origin = announceOrigin,
                    Timestamp = now,
                    ConsecutiveSuccessfulProbes = ConsecutiveSuccessfulProbes + 1,
                    LastMetadata = metadata
                },

                NodeAvailability.Unstable =>
                    ConsecutiveSuccessfulProbes + 1 < numberOfProbesUntilStable
                        ? this with {
                            Origin = announceOrigin,
                            Timestamp = now,
                            ConsecutiveSuccessfulProbes = ConsecutiveSuccessfulProbes + 1,
                            LastMetadata = metadata
                        }
                        : this with {
                            Origin = announceOrigin,
                            Availability = NodeAvailability.Stable,
                            Timestamp = now,
                            AvailabilityTimestamp = now,
                            ConsecutiveSuccessfulProbes = ConsecutiveSuccessfulProbes + 1,
                            LastMetadata = metadata
                        }
            };
        }

        /// <summary>
        /// Updates the information about this node by returning a new object to be pushed
        /// reactively.
        /// </summary>
        /// <param name="now">The time at which the update should take place.</param>
        /// <param name="numberOfProbesUntilOffline">
        /// The number of consecutive probes that do not reply until a node is classified
        /// as <see cref="NodeAvailability.Offline"/>.
        /// </param>
        /// <returns>A new object with updated state.</returns>
        internal NodeInfo UpdateMissing(DateTimeOffset now, int numberOfProbesUntilOffline) {
            // A Stable node turns Unstable on its first miss. Probing and Unstable nodes turn
            // Offline on the miss that brings the failure count to the threshold, so a threshold
            // of 2 goes Offline on the second miss. Offline nodes keep counting misses.
            return Availability switch {
                NodeAvailability.Offline => this with {
                    Timestamp = now,
                    ConsecutiveFailedProbes = ConsecutiveFailedProbes + 1
                },

                NodeAvailability.Probing => ConsecutiveFailedProbes + 1 < numberOfProbesUntilOffline
                    ? this with {
                        Timestamp = now,
                        ConsecutiveFailedProbes = ConsecutiveFailedProbes + 1
                    }
                    : this with {
                        Availability = NodeAvailability.Offline,
                        Timestamp = now,
                        AvailabilityTimestamp = now,
                        ConsecutiveFailedProbes = ConsecutiveFailedProbes + 1
                    },

                NodeAvailability.Stable => this with {
                    Availability = NodeAvailability.Unstable,
                    Timestamp = now,
                    AvailabilityTimestamp = now,
                    ConsecutiveFailedProbes = 1
                },

                NodeAvailability.Unstable => ConsecutiveFailedProbes + 1 < numberOfProbesUntilOffline
                    ? this with {
                        Timestamp = now,
                        ConsecutiveFailedProbes = ConsecutiveFailedProbes + 1
                    }
                    : this with {
                        Availability = NodeAvailability.Offline,
                        Timestamp = now,
                        AvailabilityTimestamp = now,
                        ConsecutiveFailedProbes = ConsecutiveFailedProbes + 1
                    }
            };
        }
    }
}
