// Stand-in for the WMI queries (Win32_OperatingSystem, Win32_ComputerSystem, Win32_BIOS, MSSmBios_RawSMBiosTables)
// behind 014's IDeviceDetailsProvider: WMI throws under Mono, so this provider reads the same facts of this
// machine from /sys/class/dmi/id, /proc and /etc/os-release; where the machine has no firmware serial (no DMI data, as
// on many virtual machines), the service tag is the appSetting "ServiceTag" (the setting pelveRex's client reads).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.SystemDetailsProvider.Stubs
{
    public class ProcDeviceDetailsProvider : IDeviceDetailsProvider
    {
        private readonly string _root;

        public ProcDeviceDetailsProvider()
            : this("/")
        {
        }

        /// <summary>
        /// root: folder that holds sys/, proc/ and etc/ (the file system root normally).
        /// </summary>
        public ProcDeviceDetailsProvider(string root)
        {
            _root = root;
        }

        public DeviceDetails GetDeviceDetails()
        {
            string platform = Dmi("sys_vendor");
            string serial = Dmi("product_serial");
            string serviceTag = serial;
            string manufacturerCode = null;
            string serialNumber = null;
            string code = string.IsNullOrEmpty(platform) ? null
                : ApplicationConstant.NonTorritixManufacturerList.FirstOrDefault(item => platform.ToUpper().StartsWith(item.Key.ToUpper())).Value;
            if (!string.IsNullOrEmpty(code))
            {
                serialNumber = serial;
                serviceTag = code + "-" + serial;
                manufacturerCode = code;
            }
            if (string.IsNullOrEmpty(serial)) serviceTag = ConfigurationManager.AppSettings["ServiceTag"];
            Dictionary<string, string> osRelease = ReadKeyValues("etc/os-release", '=');
            string hostName = Read("proc/sys/kernel/hostname") ?? Environment.MachineName;
            return new DeviceDetails
            {
                IPAddress = GetIpAddress(),
                Country = RegionInfo.CurrentRegion.DisplayName,
                TimeZone = TimeZone.CurrentTimeZone.StandardName,
                Name = hostName,
                Company = hostName,
                Model = Dmi("product_name"),
                OperatingSystem = Value(osRelease, "PRETTY_NAME"),
                osVersion = Value(osRelease, "VERSION_ID"),
                osSPVersion = string.Empty,
                ServicePack = string.Empty,
                Type = "UNKN",
                ServiceTag = serviceTag,
                SerialNumber = serialNumber,
                ManufacturerCode = manufacturerCode,
                Platform = platform,
                Version = typeof(ProcDeviceDetailsProvider).Assembly.GetName().Version.ToString(),
                SystemType = Environment.Is64BitOperatingSystem ? "x64-based PC" : "x86-based PC",
                Processor = Value(ReadKeyValues("proc/cpuinfo", ':'), "model name"),
                SystemRam = Value(ReadKeyValues("proc/meminfo", ':'), "MemTotal"),
                biosVersion = Dmi("bios_version"),
                lastBootUpTime = LastBoot(),
                diskSize = FreeDiskSpace(),
                ManufacturingDate = DateTime.MinValue,
                FirstBootDate = DateTime.MinValue,
                SystemId = string.Empty,
                OSArchitecture = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit"
            };
        }

        public string GetIpAddress()
        {
            try
            {
                IPAddress address = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                return address != null ? address.ToString() : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private string Dmi(string name) => Read("sys/class/dmi/id/" + name);

        private string Read(string relativePath)
        {
            try
            {
                string path = Path.Combine(_root, relativePath);
                return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private Dictionary<string, string> ReadKeyValues(string relativePath, char separator)
        {
            var values = new Dictionary<string, string>();
            string text = Read(relativePath);
            if (text == null) return values;
            foreach (string line in text.Split('\n'))
            {
                int index = line.IndexOf(separator);
                if (index <= 0) continue;
                string key = line.Substring(0, index).Trim();
                if (!values.ContainsKey(key)) values[key] = line.Substring(index + 1).Trim().Trim('"');
            }
            return values;
        }

        private static string Value(Dictionary<string, string> values, string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : null;
        }

        private DateTime LastBoot()
        {
            string uptime = Read("proc/uptime");
            double seconds;
            if (uptime != null && double.TryParse(uptime.Split(' ')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
            {
                return DateTime.Now.AddSeconds(-seconds);
            }
            return DateTime.MinValue;
        }

        private static string FreeDiskSpace()
        {
            long free = 0;
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                try
                {
                    if (drive.IsReady && drive.DriveType == DriveType.Fixed) free += drive.AvailableFreeSpace;
                }
                catch (Exception)
                {
                }
            }
            return Convert.ToString(free, CultureInfo.InvariantCulture);
        }
    }
}
