/*
 * Holds three battery diagnostic values: two integers and an AC-on flag.
 */
namespace MelleTro.Model.HwTest
{
    public class BatteryInfo
    {
        public int DIAG_HEADER_BATTERY_HEALTH { get; set; }
        public int DIAG_HEADER_BATTERY_VOLUME { get; set; }
        public bool DIAG_HEADER_BATTERY_ACON { get; set; }
    }
}
