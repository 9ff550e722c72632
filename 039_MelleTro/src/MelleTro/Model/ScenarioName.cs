/*
 * Holds the fixed scenario identifier strings, each prefixed with SCENARIO_. They are static
 * readonly fields rather than const, so callers read the values at run time instead of compiling
 * copies in.
 */
namespace MelleTro.Model
{
    public static class ScenarioName
    {
        public static readonly string BlueScreen = "SCENARIO_BLUESCREEN";
        public static readonly string SlowSystem = "SCENARIO_SLOWSYSTEM";
        public static readonly string Wireless = "SCENARIO_WIRELESS";
        public static readonly string Driver = "SCENARIO_DRIVER";
        public static readonly string SystemNotResp = "SCENARIO_SYSTEMNOTRESPONDING";
        public static readonly string SlowBoot = "SCENARIO_SLOWBOOT";
        public static readonly string BatteryProblem = "SCENARIO_BATTERYPROBLEMS";
        public static readonly string Customized = "SCENARIO_CUSTOMIZED";
        public static readonly string OneClick = "SCENARIO_ONECLICK";
    }
}
