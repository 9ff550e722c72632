using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Management;
using Microsoft.Win32;
using pelveRex.Common.Client.Core;
using pelveRex.Common.Client.Drivers.Models;

namespace pelveRex.Common.Client.Service
{
    /// <summary>
    /// Reads the inventory of this PC for the driver scan: service tag, BIOS system id and version,
    /// OS, devices and installed MSI packages. WMI is asked first (Windows); where it gives
    /// nothing, the firmware and PCI data under /sys are read. Packages come from the registry's
    /// uninstall entries.
    /// </summary>
    public class SystemInventory
    {
        /// <summary>
        /// appSettings "BiosSystemId"; when unset, /sys/class/dmi/id/product_sku or WMI
        /// Win32_ComputerSystem.SystemSKUNumber.
        /// </summary>
        public static string BiosSystemId { get; set; } = ConfigurationManager.AppSettings["BiosSystemId"];

        /// <summary>
        /// appSettings "OSCode": the catalog OS code(s) of this PC, '|'-separated; empty means no
        /// OS filter.
        /// </summary>
        public static string OSCode { get; set; } = ConfigurationManager.AppSettings["OSCode"];

        private const string DmiFolder = "/sys/class/dmi/id";
        private const string PciFolder = "/sys/bus/pci/devices";
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        public InventoryResult Scan()
        {
            var result = new InventoryResult();
            result.Tag = ServiceTagInformation.GetServiceTag();
            result.SystemID = BiosSystemId ?? ReadDmi("product_sku") ?? ReadWmi("Win32_ComputerSystem", "SystemSKUNumber") ?? string.Empty;
            result.BiosVersion = ReadDmi("bios_version") ?? ReadWmi("Win32_BIOS", "SMBIOSBIOSVersion") ?? string.Empty;

            DateTime biosDate;
            var biosDriver = new InventoryDriver { Name = "BIOS", Version = result.BiosVersion, TorritixOriginalVersion = result.BiosVersion };
            if (DateTime.TryParseExact(ReadDmi("bios_date"), "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out biosDate))
                biosDriver.Released = biosDate;
            result.BiosDevice = new InventoryDevice { Name = "BIOS", ID = "BIOS", Existing = biosDriver };

            var version = Environment.OSVersion.Version;
            result.OS = new OsInfo
            {
                Code = OSCode,
                Name = Environment.OSVersion.VersionString,
                Architecture = Environment.Is64BitOperatingSystem ? "x64" : "x86",
                Locale = CultureInfo.CurrentCulture.Name,
                MajorVersion = version.Major,
                MinorVersion = version.Minor,
                MajorRevision = version.Build,
                MinorRevision = version.Revision
            };

            result.Devices = ReadWmiDevices();
            if (result.Devices.Count == 0)
                result.Devices = ReadPciDevices();
            result.Packages = ReadMsiPackages();
            return result;
        }

        private static string ReadDmi(string name)
        {
            try
            {
                var path = Path.Combine(DmiFolder, name);
                var value = File.Exists(path) ? File.ReadAllText(path).Trim() : null;
                return string.IsNullOrEmpty(value) ? null : value;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string ReadWmi(string wmiClass, string property)
        {
            string value = null;
            foreach (ManagementObject item in new CustomManagementObjectSearcher(@"\root\CIMV2", "SELECT " + property + " FROM " + wmiClass).Get())
            {
                value = item[property] as string;
            }
            return string.IsNullOrEmpty(value) ? null : value;
        }

        private static List<InventoryDevice> ReadWmiDevices()
        {
            var devices = new List<InventoryDevice>();
            foreach (ManagementObject item in new CustomManagementObjectSearcher(@"\root\CIMV2", "SELECT DeviceID, CompatID, DeviceName, DriverVersion FROM Win32_PnPSignedDriver").Get())
            {
                devices.Add(new InventoryDevice
                {
                    Name = item["DeviceName"] as string,
                    ID = item["DeviceID"] as string,
                    CompatibleID = item["CompatID"] as string,
                    Type = InventoryObject.TYPE.PNP,
                    Existing = new InventoryDriver { Name = item["DeviceName"] as string, Version = item["DriverVersion"] as string }
                });
            }
            return devices;
        }

        /// <summary>
        /// PCI devices in Windows hardware-id form (PCI\VEN_v&amp;DEV_d&amp;SUBSYS_sv&amp;REV_r). The
        /// driver version is the kernel module's version, or the running kernel's version for
        /// drivers built into it; a device without a driver has none.
        /// </summary>
        private static List<InventoryDevice> ReadPciDevices()
        {
            var devices = new List<InventoryDevice>();
            if (!Directory.Exists(PciFolder))
                return devices;

            foreach (var folder in Directory.GetDirectories(PciFolder))
            {
                Func<string, string> read = name => File.Exists(Path.Combine(folder, name)) ? File.ReadAllText(Path.Combine(folder, name)).Trim().Replace("0x", "").ToUpperInvariant() : "";
                var vendor = read("vendor");
                var id = string.Format(@"PCI\VEN_{0}&DEV_{1}&SUBSYS_{2}{3}&REV_{4}", vendor, read("device"), read("subsystem_device"), read("subsystem_vendor"), read("revision"));

                var driverName = "";
                var driverVersion = "";
                var uevent = Path.Combine(folder, "uevent");
                foreach (var line in File.Exists(uevent) ? File.ReadAllLines(uevent) : new string[0])
                {
                    if (line.StartsWith("DRIVER="))
                        driverName = line.Substring("DRIVER=".Length);
                }
                if (driverName.Length > 0)
                {
                    var moduleVersion = Path.Combine(folder, "driver", "module", "version");
                    driverVersion = File.Exists(moduleVersion) ? File.ReadAllText(moduleVersion).Trim() : Environment.OSVersion.Version.ToString(3);
                }

                devices.Add(new InventoryDevice
                {
                    Name = string.Format("PCI device {0} ({1})", Path.GetFileName(folder), driverName),
                    ID = id,
                    CompatibleID = string.Format(@"PCI\VEN_{0}&CC_{1}", vendor, read("class")),
                    Type = InventoryObject.TYPE.PNP,
                    Existing = new InventoryDriver { Name = driverName, Version = driverVersion }
                });
            }
            return devices;
        }

        /// <summary>
        /// Windows Installer packages from the uninstall entries: the entry name is the product
        /// code, the installed version is DisplayVersion.
        /// </summary>
        private static List<InventoryPackage> ReadMsiPackages()
        {
            var packages = new List<InventoryPackage>();
            using (var uninstall = Registry.LocalMachine.OpenSubKey(UninstallKey))
            {
                if (uninstall == null)
                    return packages;

                foreach (var code in uninstall.GetSubKeyNames())
                {
                    using (var entry = uninstall.OpenSubKey(code))
                    {
                        if (entry == null || !"1".Equals(Convert.ToString(entry.GetValue("WindowsInstaller"))))
                            continue;
                        var name = entry.GetValue("DisplayName") as string;
                        packages.Add(new InventoryPackage
                        {
                            Name = name,
                            ID = code,
                            Type = InventoryObject.TYPE.MSI,
                            Existing = new InventoryDriver { Name = name, Version = entry.GetValue("DisplayVersion") as string }
                        });
                    }
                }
            }
            return packages;
        }
    }
}
