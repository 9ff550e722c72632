using System.Configuration;
using System.IO;
using System.Management;

namespace pelveRex.Common.Client.Core
{
    /// <summary>
    /// The service tag of this PC: the appSettings key "ServiceTag" when it is set (an empty value
    /// means no tag), else the firmware's serial number (/sys/class/dmi/id/product_serial, or WMI
    /// Win32_BIOS.SerialNumber on Windows), else empty.
    /// </summary>
    public static class ServiceTagInformation
    {
        public static string ServiceTag { get; set; } = ConfigurationManager.AppSettings["ServiceTag"];

        public static string GetServiceTag()
        {
            if (ServiceTag != null)
                return ServiceTag.Trim();

            const string dmiSerial = "/sys/class/dmi/id/product_serial";
            try
            {
                if (File.Exists(dmiSerial))
                    return File.ReadAllText(dmiSerial).Trim();
            }
            catch (IOException)
            {
            }
            catch (System.UnauthorizedAccessException)
            {
            }

            var serial = string.Empty;
            foreach (ManagementObject bios in new CustomManagementObjectSearcher(@"\root\CIMV2", "SELECT SerialNumber FROM Win32_BIOS").Get())
            {
                serial = bios["SerialNumber"] as string ?? string.Empty;
            }
            return serial.Trim();
        }
    }
}
