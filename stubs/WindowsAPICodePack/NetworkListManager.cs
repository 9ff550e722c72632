// Stand-in for the network list of Microsoft.WindowsAPICodePack.Net (Windows API Code Pack,
// not served by NuGet here). It lists the networks of this machine through
// System.Net.NetworkInformation: each interface that is up (loopback and tunnels left out)
// and has an IPv4 address is one network with one connection.
namespace Microsoft.WindowsAPICodePack.Net
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Security.Cryptography;
    using System.Text;

    [Flags]
    public enum NetworkConnectivityLevels
    {
        Connected = 1,
        Disconnected = 2,
        All = 3,
    }

    public enum NetworkCategory
    {
        Public = 0,
        Private = 1,
        Authenticated = 2,
    }

    public static class NetworkListManager
    {
        public static NetworkCollection GetNetworks(NetworkConnectivityLevels level)
        {
            var networks = new List<Network>();
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback || adapter.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                {
                    continue;
                }

                bool connected = adapter.OperationalStatus == OperationalStatus.Up
                    && adapter.GetIPProperties().UnicastAddresses.Any(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                if ((connected && (level & NetworkConnectivityLevels.Connected) != 0) || (!connected && (level & NetworkConnectivityLevels.Disconnected) != 0))
                {
                    networks.Add(new Network(adapter));
                }
            }

            return new NetworkCollection(networks);
        }
    }

    public sealed class NetworkCollection : IEnumerable<Network>
    {
        private readonly List<Network> networks;

        internal NetworkCollection(List<Network> networks)
        {
            this.networks = networks;
        }

        public IEnumerator<Network> GetEnumerator()
        {
            return this.networks.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    public sealed class Network
    {
        internal Network(NetworkInterface adapter)
        {
            string suffix = adapter.GetIPProperties().DnsSuffix;
            this.Name = string.IsNullOrEmpty(suffix) ? adapter.Name : suffix;
            // A network reached through a gateway counts as the machine's own (private) network;
            // one without a gateway stays public.
            this.Category = adapter.GetIPProperties().GatewayAddresses.Count > 0 ? NetworkCategory.Private : NetworkCategory.Public;
            this.Connections = new NetworkConnectionCollection(new[] { new NetworkConnection(this, AdapterGuid(adapter.Id)) });
        }

        public string Name { get; private set; }

        public NetworkCategory Category { get; private set; }

        public NetworkConnectionCollection Connections { get; private set; }

        // Windows names an adapter by a braced GUID; other systems by a name, which is mapped to a
        // stable GUID.
        private static Guid AdapterGuid(string id)
        {
            Guid guid;
            if (Guid.TryParse(id, out guid))
            {
                return guid;
            }

            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(id ?? string.Empty)));
            }
        }
    }

    public sealed class NetworkConnectionCollection : IEnumerable<NetworkConnection>
    {
        private readonly NetworkConnection[] connections;

        internal NetworkConnectionCollection(NetworkConnection[] connections)
        {
            this.connections = connections;
        }

        public IEnumerator<NetworkConnection> GetEnumerator()
        {
            return ((IEnumerable<NetworkConnection>)this.connections).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    public sealed class NetworkConnection
    {
        internal NetworkConnection(Network network, Guid adapterId)
        {
            this.Network = network;
            this.AdapterId = adapterId;
        }

        public Guid AdapterId { get; private set; }

        public Network Network { get; private set; }
    }
}
