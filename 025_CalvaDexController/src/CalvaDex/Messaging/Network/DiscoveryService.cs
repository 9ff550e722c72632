using System;
using System.Threading;

namespace CalvaDex.Messaging.Network
{
    /// <summary>
    /// One pairing attempt's discovery: the id this device pairs under and the token that stops
    /// the discovery started for it.
    /// </summary>
    public sealed class DiscoveryService
    {
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        private DiscoveryService()
        {
            DeviceUid = Guid.NewGuid().ToString();
        }

        public string DeviceUid { get; private set; }

        public CancellationToken Token => cancellation.Token;

        public static DiscoveryService Create()
        {
            return new DiscoveryService();
        }

        public void Stop()
        {
            cancellation.Cancel();
        }
    }

    /// <summary>Holds the current pairing attempt's discovery.</summary>
    public sealed class NetworkManager
    {
        public static NetworkManager Instance { get; } = new NetworkManager();

        public DiscoveryService Discovery { get; set; }
    }
}
