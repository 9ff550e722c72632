/*
 * Holds the identifier strings for individual test items, each prefixed with TESTITEM_. These are
 * separate from the SCENARIO_ names, although some share a base word, such as Driver.
 */
using System;

namespace MelleTro.Model
{
    public static class TestItemName
    {        
        public static readonly string Adapter = "TESTITEM_ADAPTER";
        public static readonly string Memory = "TESTITEM_MEMORY";
        public static readonly string WIFI = "TESTITEM_WIFI";
        /// <summary>
        /// A field name does not always match its string suffix: BT maps to BLUETOOTH.
        /// </summary>
        public static readonly string BT = "TESTITEM_BLUETOOTH";
        public static readonly string HDD = "TESTITEM_HDD";
        public static readonly string SSD = "TESTITEM_SSD";
        public static readonly string Battery = "TESTITEM_BATTERY";
        public static readonly string Fan = "TESTITEM_FAN";
        public static readonly string SystemCheck = "TESTITEM_SYSTEMCHECK";
        public static readonly string SectorCheck = "TESTITEM_SECTORCHECK";
        public static readonly string Driver = "TESTITEM_DRIVER";
        public static readonly string DiskSpace = "TESTITEM_DISKSPACE";
        public static readonly string AppUsage = "TESTITEM_APPUSAGE";
        public static readonly string FileDistribution = "TESTITEM_FILEDISTRIBUTION";
        /// <summary>
        /// This string and the boot-time one end in CHECK although their field names do not, so
        /// text built from a field name would not match.
        /// </summary>
        public static readonly string TaskScheduler = "TESTITEM_TASKSCHEDULERCHECK";
        public static readonly string BootTime = "TESTITEM_BOOTTIMECHECK";
        public static readonly string SystemStability = "TESTITEM_SYSTEMSTABILITY";
    }
}
