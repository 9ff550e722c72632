using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace MessageRouting
{
    /// <summary>One end of the link between the two PCs.</summary>
    public sealed class PcInfo
    {
        public string PcName { get; set; }
        public string IpAddress { get; set; }
    }

    /// <summary>The network this PC is on and the two ends of the migration link.</summary>
    public class NetworkStateEventArgs : EventArgs
    {
        public string NetworkName { get; set; }
        public string WifiName { get; set; }
        public PcInfo Source { get; set; }
        public PcInfo Target { get; set; }
    }

    /// <summary>The state of this machine's network and power, read from the machine.</summary>
    public static class NetworkDBOperations
    {
        public static BatteryInfo SelectBatteryInfo()
        {
            return NetworkChecks.GetPowerStatus();
        }

        public static Tuple<string, int> SelectBatteryStatus()
        {
            return NetworkChecks.CheckBatteryLevel();
        }

        public static NetworkStatus SelectNetworkDetails()
        {
            return NetworkChecks.GetNetworkStatus();
        }

        public static NetworkStateEventArgs SelectActiveConnection()
        {
            var status = NetworkChecks.GetNetworkStatus();
            var state = NetworkStateProvider.GetCurrentState();
            state.NetworkName = status.LanNetworkName ?? "";
            state.WifiName = status.Name ?? "";
            return state;
        }
    }

    /// <summary>Current ends of the link: this PC (name and first IPv4 address of an adapter that is up) and the paired PC.</summary>
    public static class NetworkStateProvider
    {
        public static NetworkStateEventArgs GetCurrentState()
        {
            var address = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            return new NetworkStateEventArgs
            {
                Source = new PcInfo { PcName = Dns.GetHostName(), IpAddress = address?.ToString() },
                Target = new PcInfo { PcName = MigrationState.Instance.IsServer ? MigrationState.Instance.Client : MigrationState.Instance.Server }
            };
        }
    }

    /// <summary>The network status last sent to the core.</summary>
    public static class NetworkStatusCache
    {
        public static CdmMessaging.Network.Out.Status LastStatus { get; set; }
    }
}
