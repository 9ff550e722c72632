namespace Migration
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.NetworkInformation;
    using App.Markers;
    using Microsoft.Win32;

    /// <summary>
    /// This PC's state that the pre-checks judge: adapters, installed applications (and the power
    /// state, which stubs/PreCheckShell answers).
    /// </summary>
    public static partial class PreCheckRequestProvider
    {
        /// <summary>The first connected wired and wireless adapters (empty names when none is up).</summary>
        public static NetworkRequest GetNetworkRequest()
        {
            var up = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .ToList();
            var lan = up.FirstOrDefault(n => n.NetworkInterfaceType != NetworkInterfaceType.Wireless80211);
            var wifi = up.FirstOrDefault(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211);

            var request = NetworkRequestBuilder.Build();
            request.Lan = new LanguageSetting { LanName = lan != null ? lan.Name : string.Empty, Type = lan != null ? lan.NetworkInterfaceType.ToString() : string.Empty };
            request.Wifi = new WifiStatus { WifiName = wifi != null ? wifi.Name : string.Empty, Type = wifi != null ? wifi.NetworkInterfaceType.ToString() : string.Empty, Authenticated = wifi != null };
            return request;
        }

        /// <summary>Display names of the installed applications (the uninstall entries of the registry).</summary>
        public static IEnumerable<string> GetInstalledApplications()
        {
            var names = new List<string>();
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
            {
                foreach (var subKeyName in key?.GetSubKeyNames() ?? new string[0])
                {
                    using (var subKey = key.OpenSubKey(subKeyName))
                    {
                        var name = subKey?.GetValue("DisplayName") as string;
                        if (!string.IsNullOrEmpty(name))
                        {
                            names.Add(name);
                        }
                    }
                }
            }

            return names;
        }
    }
}
