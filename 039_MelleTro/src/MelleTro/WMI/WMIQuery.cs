/*
 * Reads hardware identity and battery data from WMI in the local root/cimv2 namespace through one
 * lazily created shared instance. GetSysInfo runs the WMI queries once and stores the model name,
 * sub-model name and serial number in static fields, which the string getters then return. The
 * numeric getters return static fields that start at zero until assigned. Battery charge is
 * queried fresh on every call.
 */
using System;
using System.Management;
using SolveZa.DiagnosisService;
using SolveZa.Manager;
using System.Linq;
using System.Threading;

namespace MelleTro.WMI
{
    public class WMIQuery
    {
        private const string className = "WMIQuery";
        private static string nameSpace1 = "//./root/cimv2";
        private static string connectString = "select * from Win32_BIOS";
        private static string connectString1 = "select * from Win32_ComputerSystem";
        private static string connectString2 = "select * from Win32_Baseboard";
        private static string connectString3 = "select * from Win32_PerfFormattedData_Counters_ProcessorInformation Where Name=\"_Total\"";
        private static string connectString4 = "select * from Win32_Processor";
        private static string connectString5 = "select * from Win32_Battery";
        private static readonly object SynObject = new object();
        /// <summary>
        /// Volatile so a thread that skips the lock in Instance sees a fully constructed object.
        /// </summary>
        private static volatile WMIQuery instance = null;

        private static string g_SerialNumber = null;
        private static string g_ModelName = null;

        private static string g_SubModelName = null;
        private static int g_CpuFrequency = 0;
        private static int g_CpuMaxFrequency = 0;
        private static int g_CpuVoltage = 0;
        private static double g_TotalMemory = 0;
        private static double g_AvailMemory = 0;
        private static int g_MemorySpeed = 0;

        private static int g_CpuUsagePercent = 0;

        ManagementScope scope = new ManagementScope(nameSpace1);
        private readonly SemaphoreSlim Locker = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Connects the scope once at creation; a connection failure escapes from the Instance
        /// getter and leaves instance null.
        /// </summary>
        private WMIQuery()
        {
            scope.Connect();
        }

        public static WMIQuery Instance
        {
            get
            {
                // Double-checked locking: the outer check avoids locking after creation, and the
                // inner check stops two racing threads from both constructing.
                if (instance == null)
                {
                    lock (SynObject)
                    {
                        if (instance == null)
                        {
                            instance = new WMIQuery();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Runs the query on the shared scope and, for each returned object, takes the first
        /// property whose name matches exactly. The break leaves only the inner loop, so with
        /// several objects the last one's value wins. The result is empty if nothing matches or the
        /// query throws, and null if the matching property's value is null.
        /// </summary>
        private string Query(string nameSpace, string cString, string popertyName)
        {
            string value = string.Empty;
            try
            {
                var connectionString = new SelectQuery(cString);
                var query = new ManagementObjectSearcher(scope, connectionString);

                foreach (ManagementObject mo in query.Get())
                {
                    foreach (PropertyData p in mo.Properties)
                    {
                        if (p.Name.Equals(popertyName))
                        {
                            value = p.Value?.ToString();
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.WriteLine(className, "Message = " + e.Message + ", StackTrace = " + e.StackTrace);
            }

            return value;
        }

        public void GetSysInfo()
        {
            g_ModelName = Query(nameSpace1, connectString2, "Product");//type
            // With the flag at 1, the baseboard's Product serves as both model and sub-model, and
            // the serial comes from the baseboard rather than the BIOS.
            if (DiagnosisRoot.g_isMB == 1)
            {
                g_SubModelName = g_ModelName;
                g_SerialNumber = Query(nameSpace1, connectString2, "SerialNumber");
            }
            else
            {
                // Keeps the last space-separated word of the Model string, then the last
                // underscore-separated part of it. For example, "Foo Bar_X1" gives "Bar_X1" and
                // then "X1"; an empty model gives an empty sub-model.
                string[] arrayType = Query(nameSpace1, connectString1, "Model").Split(' ');
                string[] seriesType = arrayType[arrayType.Count() - 1].Split('_');
                g_SubModelName = seriesType[seriesType.Count() - 1];
                g_SerialNumber = Query(nameSpace1, connectString, "SerialNumber");
            }
        }

        public async void GetSysInfo2()
        {
        }

        public int GetMemorySpeed()
        {
            return g_MemorySpeed;
        }

        public double GetMemoryTotal()
        {
            return g_TotalMemory;
        }
        public double GetAvailMemory()
        {
            return g_AvailMemory;
        }
        public int GetCpuFrequency()
        {
            return g_CpuFrequency;
        }
        public int GetCpuMaxFrequency()
        {
            return g_CpuMaxFrequency;
        }

        public int GetCpuVoltage()
        {
            return g_CpuVoltage;
        }

        public int GetCpuUsage()
        {
            return g_CpuUsagePercent;
        }

        public string GetSerialNumber()
        {
            return g_SerialNumber;
        }

        public string GetModelName()
        {
            return g_ModelName;
        }

        public string GetSubModelName()
        {
            return g_SubModelName;
        }

        public string GetBatteryRemainCapacityPercent()
        {
            // Not cached: each call queries Win32_Battery and returns the percentage as text, or
            // an empty string when no battery object is returned.
            return Query(nameSpace1, connectString5, "EstimatedChargeRemaining");
        }

    }
}
