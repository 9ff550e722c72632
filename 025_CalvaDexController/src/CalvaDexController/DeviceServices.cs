using System;
using System.Globalization;
using System.IO;
using System.Linq;
using CloudConnector;

namespace CalvaDexController
{
    /// <summary>Services of this device the battery worker uses.</summary>
    public static class DeviceServices
    {
        /// <summary>Error code when the battery percentage cannot be read.</summary>
        private const int PercentageFetchFailure = 2465;
        private const string PowerSupplyFolder = "/sys/class/power_supply";

        public static CloudConnectorRestClient GetCloudConnectorClient()
        {
            return new CloudConnectorRestClient();
        }

        /// <summary>
        /// This machine's battery: (status, charge percent). The charge is 2465 when no battery
        /// percentage can be read and 0 when the power status itself cannot be read.
        /// </summary>
        public static Tuple<string, int> GetSystemBatteryChargeStatus()
        {
            if (!Directory.Exists(PowerSupplyFolder))
            {
                return Tuple.Create(string.Empty, 0);
            }
            foreach (string supply in Directory.GetDirectories(PowerSupplyFolder))
            {
                string typeFile = Path.Combine(supply, "type");
                if (!File.Exists(typeFile) || File.ReadAllText(typeFile).Trim() != "Battery")
                {
                    continue;
                }
                string capacityFile = Path.Combine(supply, "capacity");
                string statusFile = Path.Combine(supply, "status");
                int charge;
                string status = File.Exists(statusFile) ? File.ReadAllText(statusFile).Trim() : string.Empty;
                if (File.Exists(capacityFile) && int.TryParse(File.ReadAllText(capacityFile).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out charge))
                {
                    return Tuple.Create(status, charge);
                }
                return Tuple.Create(status, PercentageFetchFailure);
            }
            return Tuple.Create(string.Empty, PercentageFetchFailure);
        }
    }
}
