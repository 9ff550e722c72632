/*
 * Holds the symptom-code strings that the hardware test items store in symptomCode and compare
 * against to decide pass or fail. Each value is an internal static readonly string, so only code
 * in this assembly reads them, and the items' checks match them with ordinal string equality.
 * Several names share one value, so a comparison against one of them also matches the other.
 */
using SolveZa.DiagnosisService;
using SolveZa.Manager;
using Newtonsoft.Json;
using System.Net.NetworkInformation;

namespace MelleTro.Model.HwTest
{
    /// <summary>
    /// The instance constructor does nothing; every value is static and read through the class
    /// name.
    /// </summary>
    public class ErrorCode
    {
        public ErrorCode()
        {
        }

        /// <summary>
        /// The pass code: HddTestItem requires it on each disk, HddDefragTestItem accepts it beside
        /// HDD_DEFRAG_CODE, and FanTestItem sets it when the service version skips the fan test.
        /// HddUsageTestItem writes the same text as a literal.
        /// </summary>
        internal static readonly string SUCCESS_CODE = "HW_N_01";
        /// <summary>
        /// Same value as HDD_DISK_CHECK further down.
        /// </summary>
        internal static readonly string HDD_VOLUME_CODE = "SW_HDD_01";
        /// <summary>
        /// HddDefragTestItem starts with this as its symptom code and still counts a volume whose
        /// analysis reports it as passing.
        /// </summary>
        internal static readonly string HDD_DEFRAG_CODE = "SW_HDD_02";
        /// <summary>
        /// Same value as MEMORYTEST_CHECK_MEM_USAGE, and CPU_CODE matches CPU_CHECK_CPU_USAGE in
        /// the same way.
        /// </summary>
        internal static readonly string MEM_CODE = "SW_MEM_01";
        internal static readonly string CPU_CODE = "SW_CPU_01";
        //Battery error codes
        internal static readonly string BATTERY_CODE = "SW_BAT_01";
        internal static readonly string BATTERY_CODE_NOBATTERY = "HW_BAT_08";
        internal static readonly string BATTERY_CODE_CELL_SHUTDOWN_VOLTAGE_PROTECTION_ABNORMAL = "HW_BAT_01";
        internal static readonly string BATTERY_CODE_PFSTATUS_ABNORMAL = "HW_BAT_02";
        internal static readonly string BATTERY_CODE_CELL_VOLTAGE_ABNORMAL = "HW_BAT_03";
        internal static readonly string BATTERY_CODE_DETECT_CURRENT_ABNORMAL = "HW_BAT_04";
        internal static readonly string BATTERY_CODE_VOLTAGE_ABNORMAL = "HW_BAT_06";
        internal static readonly string BATTERY_CODE_TEMPATURE_ABNORMAL = "HW_BAT_07";
        internal static readonly string BATTERY_CODE_ADAPATER_FAIL = "HW_AC_01";
        internal static readonly string BATTERY_CODE_BAD = "HW_BAT_11";
        internal static readonly string BATTERY_CODE_PFTIMEOUT = "HW_BAT_16";
        internal static readonly string BATTERY_CODE_SMBUSFAILTIMEOUT = "HW_BAT_17";
        internal static readonly string MEMORYTEST_BAD_BLOCK = "HW_MEM_01";
        internal static readonly string MEMORYTEST_CHECK_MEM_USAGE = "SW_MEM_01";
        internal static readonly string CPU_CHECK_CPU_USAGE = "SW_CPU_01";


        internal static readonly string BT_DEVICE_NOTEXIST = "HW_BT_01";
        internal static readonly string BT_DRIVE_PROBLEM = "SW_BT_01";

        /// <summary>
        /// FanTestItem does not list this code as a failure, so a fan test ending with it is still
        /// marked Normal.
        /// </summary>
        internal static readonly string FAN_NOT_SUPPORT_FAIL = "SW_FAN_06";
        /// <summary>
        /// These six RPM codes are the only ones FanTestItem.IsResultSuccess reports as failure;
        /// the _2 variants are checked the same way as the plain ones.
        /// </summary>
        internal static readonly string FAN_LOW_RPM_ABNORMAL = "HW_FAN_03";
        internal static readonly string FAN_LOW_RPM_ABNORMAL_2 = "HW_FAN_07";
        internal static readonly string FAN_MEDIUM_RPM_ABNORMAL = "HW_FAN_04";
        internal static readonly string FAN_MEDIUM_RPM_ABNORMAL_2 = "HW_FAN_08";
        internal static readonly string FAN_HIGH_RPM_ABNORMAL = "HW_FAN_05";
        internal static readonly string FAN_HIGH_RPM_ABNORMAL_2 = "HW_FAN_09";

        internal static readonly string SSDTEST_DEVICE_NOTEXIST = "";
        internal static readonly string SSDTEST_NVME_HEALTH_FAIL = "";
        internal static readonly string SSDTEST_NEW_SMART = "HW_SSD_02";
        internal static readonly string SSDTEST_NEW_READ_FAIL = "HW_SSD_031";

        internal static readonly string TASK_APP_LIST = "SW_Apps_01";
        internal static readonly string TASK_SCHEDULER_LIST = "SW_Apps_02";


        internal static readonly string HDDTEST_DEVICE_NOTEXIST = "";
        internal static readonly string HDDTEST_NOT_SATA = "";
        internal static readonly string HDDTEST_IS_SSD = "";
        /// <summary>
        /// HddTestItem compares only against SUCCESS_CODE, so any of these codes on one disk makes
        /// the whole item an Error.
        /// </summary>
        internal static readonly string HDDTEST_SMART_5_FAIL = "HW_HDD_01";
        internal static readonly string HDDTEST_SMART_197_FAIL = "HW_HDD_02";
        internal static readonly string HDDTEST_SMART_OTHER_FAIL = "HW_HDD_03";
        internal static readonly string HDDTEST_READ_FAIL = "HW_HDD_04";
        internal static readonly string HDD_DISK_CHECK = "SW_HDD_01";


        internal static readonly string WIFITEST_DEVICE_NOTEXIST = "HW_WIFI_01";
        internal static readonly string WIFITEST_DHCP_DISABLED = "HW_WIFI_02";
        internal static readonly string WIFITEST_IPADDRESS_FAIL = "HW_WIFI_06";
        internal static readonly string WIFITEST_HARDWARE_DISABLED = "SW_WIFI_09";
        internal static readonly string WIFITEST_SOFTWARE_DISABLE = "SW_WIFI_10";
        internal static readonly string WIFITEST_NOT_CONNECTION = "SW_WIFI_08";
        internal static readonly string WIFITEST_HW_STATE = "SW_WIFI_11";
        internal static readonly string WIFITEST_DRIVE_PROBLEM = "SW_WIFI_12";
        internal static readonly string WIFITEST_SIGNAL_QUALITY_FAIL = "SW_WIFI_02";
        internal static readonly string WIFITEST_SIGNAL_QUALITY_Normal = "SW_WIFI_06";
        internal static readonly string WIFITEST_SIGNAL_QUALITY_Good = "SW_WIFI_07";
        internal static readonly string WIFITEST_AIRPLANE_MODE = "SW_WIFI_03";
        internal static readonly string WIFITEST_PING_FAIL = "SW_WIFI_04";
        internal static readonly string WIFITEST_HW_AP_CAP_FAIL = "SW_WIFI_05";
        internal static readonly string WIFITEST_ENVIROMENT_INTERFERENCELELVEL_HIGH_24G = "SW_WIFI_14";
        internal static readonly string WIFITEST_ENVIROMENT_INTERFERENCELELVEL_HIGH_5G = "SW_WIFI_15";
    }
}
