/*
 * Gathers local IPv4 addresses and machine identity details. NetworkHelper lists IPv4 unicast
 * addresses on Ethernet and Wi-Fi adapters only. DeviceInfoProvider, an IRecordSource, returns
 * either a configured address list or the IPv4 addresses of every non-loopback adapter, along with
 * the machine name and the manufacturer and model read from WMI's Win32_ComputerSystem class. The
 * classes share no state, so each call queries the system again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;

namespace Migration
{
    [ExcludeFromCodeCoverage]
    public static class NetworkHelper
    {
        /// <summary>
        /// Gets ipv4 from ethernet and wifi
        /// </summary>
        /// <returns>list of ipv4 nic cards - wifi and ethernet</returns>
        public static List<string> GetLocalIpAddresses() {
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            // Keeps only Wireless80211 and Ethernet adapters, so tunnel, PPP and similar types are
            // dropped. An adapter with two IPv4 addresses contributes both, and IPv6 addresses are
            // filtered out by the InterNetwork check.
            return networkInterfaces
                .Where(networkInterface => networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                .SelectMany(networkInterface => networkInterface.GetIPProperties().UnicastAddresses)
                .Where(address => address.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                .Select(address => address.Address.ToString()).ToList();
        }
    }

    [ExcludeFromCodeCoverage]
    public sealed class DeviceInfoProvider : IRecordSource
    {
        /// <summary>
        /// Gets any ipv4 of the client.
        /// </summary>
        /// <returns>A list of valid ip addresses</returns>
        public List<string> GetNames() {
            // The setting DiscoveryLocalAddresses limits discovery to the listed local addresses.
            List<string> configured = ConfigReader.GetList("DiscoveryLocalAddresses");
            // A non-empty configured list is returned as it stands, without checking that its
            // addresses exist on any adapter.
            if (configured.Count > 0) {
                return configured;
            }
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            return networkInterfaces
                .Where(networkInterface => networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(networkInterface => networkInterface.GetIPProperties().UnicastAddresses)
                .Where(address => address.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                .Select(address => address.Address.ToString()).ToList();
        }

        public string GetLabel() {
            return System.Environment.MachineName;
        }

        public void ReadPair(out string manufacturer, out string model) {
            // Both outputs start empty, so a query that matches nothing yields two empty strings.
            manufacturer = "";
            model = "";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_ComputerSystem");
            using (searcher) {
                // A failed query or a missing property (ToString throws) resets both outputs
                // together, so callers never get a manufacturer without a model.
                try {
                    // OfType keeps only ManagementObject results, and only the first match
                    // supplies both values.
                    IEnumerable<ManagementObject> dtoCollection = searcher.Get().OfType<ManagementObject>();
                    if (dtoCollection != null && dtoCollection.Any()) {
                        manufacturer = dtoCollection.First().GetPropertyValue("Manufacturer").ToString();
                        model = dtoCollection.First().GetPropertyValue("Model").ToString();
                    }
                } catch (Exception ex) {
                    LogManager.Instance.GetLogger(null).Error(typeof(DeviceInfoProvider), "GetDeviceManufacturerAndModel - caught exception", ex);
                    manufacturer = "";
                    model = "";
                }
            }
        }
    }
}
