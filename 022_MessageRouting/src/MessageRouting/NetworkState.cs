using System;
using System.Globalization;
using System.IO;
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
            return IsWindows ? NetworkChecks.GetPowerStatus() : ReadPowerSupply();
        }

        public static Tuple<string, int> SelectBatteryStatus()
        {
            if (IsWindows)
            {
                return NetworkChecks.CheckBatteryLevel();
            }
            // NetworkChecks' rule over this machine's reading: AC 0, battery above the critical
            // level 2464, critical or unknown 2465.
            var power = ReadPowerSupply();
            if (power.PowerStatus == "1")
            {
                return new Tuple<string, int>("User PC Connected to AC Power Source", 0);
            }
            int percentage;
            if (power.PowerStatus == "0" && int.TryParse(power.BatteryPercentage, out percentage)
                && percentage >= int.Parse(AppSettingsManager.GetSettings(Toggle.Disabled, "CriticalBatteryPercentage", true), CultureInfo.InvariantCulture))
            {
                return new Tuple<string, int>("System is not plugged to AC Power source", 2464);
            }
            return new Tuple<string, int>("Battery Percentage is at a critical level", 2465);
        }

        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// Outside Windows (the WinForms power status needs a display there): the kernel's power
        /// supplies, as the PowerLineStatus codes (1 AC, 0 battery, 255 unknown) and the battery level.
        /// </summary>
        private static BatteryInfo ReadPowerSupply()
        {
            var info = new BatteryInfo { PowerStatus = "255", BatteryPercentage = "" };
            var root = new DirectoryInfo("/sys/class/power_supply");
            if (!root.Exists)
            {
                return info;
            }
            foreach (var supply in root.GetDirectories())
            {
                var type = ReadValue(supply, "type");
                if (type == "Mains" && ReadValue(supply, "online") != null)
                {
                    info.PowerStatus = ReadValue(supply, "online") == "1" ? "1" : "0";
                }
                else if (type == "Battery" && ReadValue(supply, "capacity") != null)
                {
                    info.BatteryPercentage = ReadValue(supply, "capacity");
                }
            }
            return info;
        }

        private static string ReadValue(DirectoryInfo supply, string name)
        {
            var file = Path.Combine(supply.FullName, name);
            return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
        }

        public static NetworkStatus SelectNetworkDetails()
        {
            if (IsWindows)
            {
                return NetworkChecks.GetNetworkStatus();
            }
            // Outside Windows (NetworkChecks matches Windows adapter ids there): the adapters that
            // are up, wired as LAN and wireless as Wi-Fi, with NetworkChecks' codes and texts.
            var up = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback).ToList();
            var lan = up.FirstOrDefault(n => n.NetworkInterfaceType != NetworkInterfaceType.Wireless80211);
            var wifi = up.FirstOrDefault(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211);
            if (lan == null && wifi == null)
            {
                return new NetworkStatus { Condition = false, Message = "System is not connected to any network.", ErrorCode = 2482 };
            }
            return new NetworkStatus { Condition = true, Message = "User PC Connected to a network", LanNetworkName = lan?.Name, WifiCategory = wifi?.NetworkInterfaceType.ToString(), Name = wifi?.Name };
        }

        public static NetworkStateEventArgs SelectActiveConnection()
        {
            var status = SelectNetworkDetails();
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
