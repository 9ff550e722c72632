// Stand-in for the Windows power status query (SYSTEM_POWER_STATUS through WinForms/WMI, which need a
// Windows session): answers from this machine's /sys/class/power_supply. No battery: on mains power, 100 %.
namespace Migration
{
    using System.IO;
    using System.Linq;

    public static partial class PreCheckRequestProvider
    {
        private const string PowerSupplyFolder = "/sys/class/power_supply";

        public static BatteryRequest GetBatteryRequest()
        {
            var supplies = Directory.Exists(PowerSupplyFolder) ? Directory.GetDirectories(PowerSupplyFolder) : new string[0];
            var battery = supplies.FirstOrDefault(s => Read(s, "type") == "Battery");
            if (battery == null)
            {
                return new BatteryRequest { PowerLineStatus = "1", BatteryLifePercent = "100" };
            }

            bool onMains = supplies.Any(s => Read(s, "type") == "Mains" && Read(s, "online") == "1");
            return new BatteryRequest { PowerLineStatus = onMains ? "1" : "0", BatteryLifePercent = Read(battery, "capacity") ?? "0" };
        }

        private static string Read(string supply, string name)
        {
            string path = Path.Combine(supply, name);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }
    }
}
