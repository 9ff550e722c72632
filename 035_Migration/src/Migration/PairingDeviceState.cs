namespace Migration
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Holds the state of a device pairing session.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal sealed class PairingDeviceState
    {
        /// <summary>
        /// An enum representing the state of the pairing.
        /// </summary>
        internal enum PairingState
        {
            /// <summary>
            /// The idle state
            /// </summary>
            Idle,

            /// <summary>
            /// The awaiting code state
            /// </summary>
            AwaitingCode,

            /// <summary>
            /// The code entered state
            /// </summary>
            CodeEntered,

            /// <summary>
            /// The paired state
            /// </summary>
            Paired,

            /// <summary>
            /// The expired state
            /// </summary>
            Expired
        }

        /// <summary>
        /// Gets or sets the current state of the pairing
        /// </summary>
        /// <value>
        /// The state of the current pairing.
        /// </value>
        internal PairingState State { get; set; }

        /// <summary>
        /// Gets or sets the network transport.
        /// </summary>
        /// <value>
        /// The network transport.
        /// </value>
        internal IConnectionSettings ConnectionSettings { get; set; }

        /// <summary>
        /// Gets or sets the pairing strategy.
        /// </summary>
        /// <value>
        /// The pairing strategy.
        /// </value>
        internal IMessageSender MessageSender { get; set; }

        /// <summary>
        /// Gets or sets the secure transport.
        /// </summary>
        /// <value>
        /// The secure transport.
        /// </value>
        internal IPeerSession PeerSession { get; set; }

        /// <summary>
        /// Gets or sets the number of failed attempts.
        /// </summary>
        /// <value>
        /// The number of failed attempts.
        /// </value>
        internal int AttemptCount { get; set; }

        /// <summary>
        /// Gets or sets the backoff duration in seconds.
        /// </summary>
        /// <value>
        /// The backoff duration in seconds.
        /// </value>
        internal long BackoffSeconds { get; set; }

        /// <summary>
        /// Gets or sets the next backoff duration in seconds.
        /// </summary>
        /// <value>
        /// The next backoff duration in seconds.
        /// </value>
        internal long NextBackoffDurationInSeconds { get; set; }

        /// <summary>
        /// Gets or sets the shared secret.
        /// </summary>
        /// <value>
        /// The shared secret.
        /// </value>
        internal string Hostname { get; set; }

        internal string RemoteHostname { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is alive.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is alive; otherwise, <c>false</c>.
        /// </value>
        internal bool IsAlive { get; set; } = true;

        /// <summary>
        /// Gets or sets the device identifier.
        /// </summary>
        /// <value>
        /// The device identifier.
        /// </value>
        internal string DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the will pair after.
        /// </summary>
        /// <value>
        /// The will pair after.
        /// </value>
        internal DateTime? LastCodeUpdateTime { get; set; }

        /// <summary>
        /// Gets or sets the code entered.
        /// </summary>
        /// <value>
        /// The code entered.
        /// </value>
        public string CodeEntered { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [pairing stopped due to in activity].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [pairing stopped due to in activity]; otherwise, <c>false</c>.
        /// </value>
        internal bool IsBlocked { get; set; }
    }
}
