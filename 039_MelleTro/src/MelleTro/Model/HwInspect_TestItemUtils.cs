/*
 * Builds the list of hardware test items to run for a selected inspection item, choosing the list
 * by the item's exact runtime type. Each builder reads device and service-version fields on
 * DiagnosisRoot, so those fields must be filled in before any call. Each call returns a new
 * ObservableCollection holding new HwTestItem objects. The two full-scan builders number each item
 * by its position in the list and may set DiagnosisRoot.g_IsSupportFan as a side effect. The other
 * builders pass 0 to every item.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

using MelleTro.Model.HwTest;
using SolveZa.DiagnosisService;
using SolveZa.Manager;

namespace MelleTro.Model
{
    /// <summary>
    /// Holds no per-call state apart from the log tag, so one shared instance serves every caller.
    /// </summary>
    class HwInspect_TestItemUtils
    {
        /// <summary>
        /// Stays null until the first GetInstance call creates it; after that the same object is
        /// returned.
        /// </summary>
        static HwInspect_TestItemUtils INSTANCE = null;
        /// <summary>
        /// Creates the instance lazily on the first call and returns that same object on every
        /// later call.
        /// </summary>
        public static HwInspect_TestItemUtils GetInstance()
        {
            if (INSTANCE == null)
            {
                INSTANCE = new HwInspect_TestItemUtils();
            }
            return INSTANCE;
        }

        /// <summary>
        /// Compares GetType() for equality, so only the exact listed types match and a subclass of
        /// one of them falls through to the final return. A null inspectItem throws at the first
        /// GetType call.
        /// </summary>
        public ObservableCollection<HwTestItem> GetTestColle(Inspect.InspectItem inspectItem)
        {
            // 開機時有藍屏
            if (inspectItem.GetType() == typeof(Inspect.BlueScreenItem))
            {
                return GetBlueScreenTestColle();
            }
            // 系統緩慢
            else if (inspectItem.GetType() == typeof(Inspect.SystemSlowItem))
            {
                return GetSystemSlowTestColle();
            }
            else if (inspectItem.GetType() == typeof(Inspect.WifiConnItem))
            {
                // Reads the first character of g_serVersion, so an empty version string throws
                // here. Traced with a version starting with '2': 207 gives the single Wi-Fi list,
                // 208 gives the three-item Wi-Fi, Bluetooth and driver list, and 209 or higher
                // gives the single list again.
                if (DiagnosisRoot.g_serVersion[0] == '2'
                    && DiagnosisRoot.g_serVersionInt >= 207
                    && DiagnosisRoot.g_serVersionInt != 208)
                {
                    return GetWifiConnTestColle2();
                }
                else
                    return GetWifiConnTestColle();
            }
            else if (inspectItem.GetType() == typeof(Inspect.SystemResetItem))
            {
                return GetSystemResetTestColle();
            }
            else if (inspectItem.GetType() == typeof(Inspect.SystemNoRespItem))
            {
                return GetSystemNoRespTestColle();
            }
            else if (inspectItem.GetType() == typeof(Inspect.BootSlowItem))
            {
                return GetBootSlowTestColle();
            }
            else if (inspectItem.GetType() == typeof(Inspect.BatteryItem))
            {
                return GetBatteryTestColle();
            }
            else if (inspectItem.GetType() == typeof(Inspect.HwDriverItem))
            {
                return GetHwDriverTestColle();
            }
            else if (inspectItem.GetType() == typeof(Inspect.EightinoneItem))
            {
                return GetEightinoneTestColle();
            }
            else if (inspectItem.GetType() == typeof(Inspect.OneClickTestItem))
            {
                return GetOneClickTestColle();
            }
            else if (inspectItem.GetType() == typeof(Inspect.OtherProbItem))
            {
                return GetOtherProbTestColle();
            }
            // Reached by OtherProbItem's type and by any unmatched type, and both get the same
            // empty collection.
            return GetOtherProbTestColle();
        }

        /// <summary>
        /// Returns a one-item battery list with index 0, built the same way as GetBatteryTestColle.
        /// </summary>
        ObservableCollection<HwTestItem> GetTempTestColle()
        {
            HwTestItem[] arrColle = {
                new HwTest.BatteryTestItem(0)
            };
            ObservableCollection<HwTestItem> obserColle = new ObservableCollection<HwTestItem>(arrColle);
            return obserColle;
        }

        /// <summary>
        /// Runs memory first, then the disk tests the device reports, then the driver test. The
        /// stability test is appended only for a version string starting with '2'.
        /// </summary>
        ObservableCollection<HwTestItem> GetBlueScreenTestColle()
        {
            // Memory
            ObservableCollection<HwTestItem> obserColle = new ObservableCollection<HwTestItem>();
            obserColle.Add(new HwTest.MemTestItem(0));

            // Disk tests are turned off only when g_pcTypeHex is "3" and g_oemstring2 is longer
            // than 20 characters with '2' at index 19. The && order checks for null and length
            // before the index is read, so a short or missing string leaves disks enabled.
            bool enableDisk = true;
            if (DiagnosisRoot.g_pcTypeHex.Equals("3")
                && !string.IsNullOrEmpty(DiagnosisRoot.g_oemstring2)
                && DiagnosisRoot.g_oemstring2.Length > 20
                && DiagnosisRoot.g_oemstring2[19] == '2')
            {
                enableDisk = false;
            }
            // The non-short-circuit & is used on plain bools, so the result is the same as &&. HDD
            // is added before SSD here, and both are added when the device reports both.
            if (DiagnosisRoot.g_HasHdd & enableDisk)
            {
                obserColle.Add(new HwTest.HddTestItem(0));
            }
            if (DiagnosisRoot.g_HasSSD & enableDisk)
            {
                obserColle.Add(new HwTest.SSDTestItem(0));
            }
            // Driver
            obserColle.Add(new HwTest.DriverTestItem(0));
            if (DiagnosisRoot.g_serVersion[0] == '2')
            {
                // System Stability
                obserColle.Add(new HwTest.SystemStabilityTestItem(0));
            }
            return obserColle;
        }

        /// <summary>
        /// Appends memory, the reported disks and the process test in that order, then the fan test
        /// when the fan conditions below hold.
        /// </summary>
        ObservableCollection<HwTestItem> GetSystemSlowTestColle()
        {
            // Memory
            ObservableCollection<HwTestItem> obserColle = new ObservableCollection<HwTestItem>();
            obserColle.Add(new HwTest.MemTestItem(0));

            bool enableDisk = true;
            if (DiagnosisRoot.g_pcTypeHex.Equals("3")
                && !string.IsNullOrEmpty(DiagnosisRoot.g_oemstring2)
                && DiagnosisRoot.g_oemstring2.Length > 20
                && DiagnosisRoot.g_oemstring2[19] == '2')
            {
                enableDisk = false;
            }
            if (DiagnosisRoot.g_HasHdd & enableDisk)
            {
                obserColle.Add(new HwTest.HddTestItem(0));
            }
            if (DiagnosisRoot.g_HasSSD & enableDisk)
            {
                obserColle.Add(new HwTest.SSDTestItem(0));
            }
            // Process
            obserColle.Add(new HwTest.ProcessItem(0));

            // For g_pcTypeHex "3", the fan test starts disabled and is re-enabled only when
            // g_productName is non-empty and contains the checked substring. Every other PC type
            // starts enabled.
            bool enableFan = true;
            if (DiagnosisRoot.g_pcTypeHex.Equals("3"))
            {
                enableFan = false;
                if (!string.IsNullOrEmpty(DiagnosisRoot.g_productName)
                    && DiagnosisRoot.g_productName.Contains("MINIPC"))
                {
                    enableFan = true;
                }
            }
            // Beyond enableFan, the fan test also needs a model name that matches none of the
            // listed substrings, a version starting with '2' with g_serVersionInt of at least
            // 2014, and at least one fan. For example, a version value of 2013 or a fan count of 0
            // drops it.
            if (enableFan
                && !DiagnosisRoot.g_modelName.Contains("FX505")
                && !DiagnosisRoot.g_modelName.Contains("FX705")
                && !DiagnosisRoot.g_modelName.Contains("UX534FAC")
                && !DiagnosisRoot.g_modelName.Contains("UX533FN")
                && !DiagnosisRoot.g_modelName.Contains("MJ401TA")
                && !DiagnosisRoot.g_modelName.Contains("UX534FA")
                && DiagnosisRoot.g_serVersion[0] == '2'
                && DiagnosisRoot.g_serVersionInt >= 2014
                && DiagnosisRoot.g_FanCounts > 0)
            {
                // Fan check
                obserColle.Add(new HwTest.FanTestItem(0));
            }

            return obserColle;
        }

        /// <summary>
        /// Used for newer service versions and runs only the Wi-Fi test.
        /// </summary>
        ObservableCollection<HwTestItem> GetWifiConnTestColle2()
        {
            HwTestItem[] arrColle = {
                new HwTest.WifiTestItem(0)
            };
            ObservableCollection<HwTestItem> obserColle = new ObservableCollection<HwTestItem>(arrColle);
            return obserColle;
        }

        /// <summary>
        /// Used for older service versions, and also for version 208, and runs Wi-Fi, Bluetooth and
        /// driver tests in that order.
        /// </summary>
        ObservableCollection<HwTestItem> GetWifiConnTestColle()
        {
            HwTestItem[] arrColle = {
                new HwTest.WifiTestItem(0),
                new HwTest.BtTestItem(0),
                new HwTest.DriverTestItem(0)
            };
            ObservableCollection<HwTestItem> obserColle = new ObservableCollection<HwTestItem>(arrColle);
            return obserColle;
        }

        /// <summary>
        /// Returns an empty collection, so a system-reset inspection runs no hardware tests.
        /// </summary>
        ObservableCollection<HwTestItem> GetSystemResetTestColle()
        {
            HwTestItem[] arrColle = {
            };
            ObservableCollection<HwTestItem> obserColle = new ObservableCollection<HwTestItem>(arrColle);
            return obserColle;
        }

        /// <summary>
        /// Holds only the disk tests. The result is empty when the device reports no HDD or SSD, or
        /// when the OEM-string rule disables disks.
        /// </summary>
        ObservableCollection<HwTestItem> GetSystemNoRespTestColle()
        {
            ObservableCollection<HwTestItem> obserColle = new ObservableCollection<HwTestItem>();
            bool enableDisk = true;
            if (DiagnosisRoot.g_pcTypeHex.Equals("3")
                && !string.IsNullOrEmpty(DiagnosisRoot.g_oemstring2)
                && DiagnosisRoot.g_oemstring2.Length > 20
                && DiagnosisRoot.g_oemstring2[19] == '2')
            {
                enableDisk = false;
            }
            if (DiagnosisRoot.g_HasHdd & enableDisk)
            {
                obserColle.Add(new HwTest.HddTestItem(0));
            }
            if (DiagnosisRoot.g_HasSSD & enableDisk)
            {
                obserColle.Add(new HwTest.SSDTestItem(0));
            }

            return obserColle;
        }

        /// <summary>
        /// Runs memory, then the reported disks, then the boot test, then the task test.
        /// </summary>
        ObservableCollection<HwTestItem> GetBootSlowTestColle()
        {
            ObservableCollection<HwTestItem> obserColle = new ObservableCollection<HwTestItem>();
            obserColle.Add(new HwTest.MemTestItem(0));

            bool enableDisk = true;
            if (DiagnosisRoot.g_pcTypeHex.Equals("3")
                && !string.IsNullOrEmpty(DiagnosisRoot.g_oemstring2)
                && DiagnosisRoot.g_oemstring2.Length > 20
                && DiagnosisRoot.g_oemstring2[19] == '2')
            {
                enableDisk = false;
            }
            if (DiagnosisRoot.g_HasHdd & enableDisk)
            {
                obserColle.Add(new HwTest.HddTestItem(0));
            }
            if (DiagnosisRoot.g_HasSSD & enableDisk)
            {
                obserColle.Add(new HwTest.SSDTestItem(0));
            }
            // Boot
            obserColle.Add(new HwTest.BootTestItem(0));
            // Task
            obserColle.Add(new HwTest.TaskTestItem(0));

            return obserColle;
        }

        /// <summary>
        /// Runs only the battery test, with index 0.
        /// </summary>
        ObservableCollection<HwTestItem> GetBatteryTestColle()
        {
            HwTestItem[] arrColle = {
                new HwTest.BatteryTestItem(0)
            };
            ObservableCollection<HwTestItem> obserColle = new ObservableCollection<HwTestItem>(arrColle);
            return obserColle;
        }

        /// <summary>
        /// Runs only the driver test, with index 0.
        /// </summary>
        ObservableCollection<HwTestItem> GetHwDriverTestColle()
        {
            HwTestItem[] arrColle = {
                new HwTest.DriverTestItem(0)
            };
            ObservableCollection<HwTestItem> obserColle = new ObservableCollection<HwTestItem>(arrColle);
            return obserColle;
        }

        /// <summary>
        /// Each item gets obserColle.Count as its index, which is its position in the list. For
        /// example, when the adapter test is added it gets 0 and memory gets 1; when the adapter
        /// test is skipped, memory gets 0.
        /// </summary>
        ObservableCollection<HwTestItem> GetEightinoneTestColle()
        {
            ObservableCollection<HwTestItem> obserColle = new ObservableCollection<HwTestItem>();
            try
            {
                // 如果為主機板先撈Wifi測試
                if (DiagnosisRoot.g_isMB == 1)
                {
                    // A motherboard-only device gets a single Wi-Fi item at index 0, and every
                    // other test is skipped.
                    obserColle.Add(new HwTest.WifiTestItem(obserColle.Count));
                }
                else
                {
                    // Adapter
                    if (DiagnosisRoot.g_serVersion[0] == '2'
                        && DiagnosisRoot.g_serVersionInt >= 2012
                        && !DiagnosisRoot.g_pcTypeHex.Equals("3")
                        && !DiagnosisRoot.g_pcTypeHex.Equals("d")
                        && !DiagnosisRoot.g_modelName.Contains("MJ401TA")
                        && !DiagnosisRoot.g_strBatteryHex.Equals("6001"))
                    {
                        // add Adapter Item
                        obserColle.Add(new HwTest.AdapterTestItem(obserColle.Count));
                    }
                    // Memory
                    obserColle.Add(new HwTest.MemTestItem(obserColle.Count));
                    // Wifi + Bt
                    if ( DiagnosisRoot.g_pcTypeHex.Equals("3"))
                    {
                        // For g_pcTypeHex "3", Wi-Fi is skipped when g_wlanInfoHex equals "3001".
                        // For other types, Wi-Fi is always added.
                        if (!DiagnosisRoot.g_wlanInfoHex.Equals("3001"))
                        {
                            obserColle.Add(new HwTest.WifiTestItem(obserColle.Count));
                        }
                        // Bluetooth is skipped whenever g_BTInfoHex equals "4001", whatever the PC
                        // type.
                        if (!DiagnosisRoot.g_BTInfoHex.Equals("4001"))
                        {
                            obserColle.Add(new HwTest.BtTestItem(obserColle.Count));
                        }
                    }
                    else
                    {
                        obserColle.Add(new HwTest.WifiTestItem(obserColle.Count));
                        if (!DiagnosisRoot.g_BTInfoHex.Equals("4001"))
                        {
                            obserColle.Add(new HwTest.BtTestItem(obserColle.Count));
                        }
                    }
                    // SSD + HDD
                    bool enableDisk = true;
                    if (DiagnosisRoot.g_pcTypeHex.Equals("3")
                        && !string.IsNullOrEmpty(DiagnosisRoot.g_oemstring2)
                        && DiagnosisRoot.g_oemstring2.Length > 20
                        && DiagnosisRoot.g_oemstring2[19] == '2')
                    {
                        enableDisk = false;
                    }
                    // Unlike the per-symptom lists, SSD is added before HDD here, so SSD takes the
                    // lower index when both exist.
                    bool hasHdd = DiagnosisRoot.g_HasHdd;
                    if (DiagnosisRoot.g_HasSSD & enableDisk)
                    {
                        obserColle.Add(new HwTest.SSDTestItem(obserColle.Count));
                    }
                    if (hasHdd & enableDisk)
                    {
                        obserColle.Add(new HwTest.HddTestItem(obserColle.Count));
                    }
                    // Battery
                    if (!DiagnosisRoot.g_strBatteryHex.Equals("6001")
                        && !DiagnosisRoot.g_modelName.Contains("MJ401TA"))
                    {
                        obserColle.Add(new HwTest.BatteryTestItem(obserColle.Count));
                    }
                    // Fan
                    bool enableFan = true;
                    if (DiagnosisRoot.g_pcTypeHex.Equals("3"))
                    {
                        enableFan = false;
                        if (!string.IsNullOrEmpty(DiagnosisRoot.g_productName)
                            && DiagnosisRoot.g_productName.Contains("MINIPC"))
                        {
                            enableFan = true;
                        }
                    }
                    if (enableFan
                        && !DiagnosisRoot.g_modelName.Contains("FX505")
                        && !DiagnosisRoot.g_modelName.Contains("FX705")
                        && !DiagnosisRoot.g_modelName.Contains("UX534FAC")
                        && !DiagnosisRoot.g_modelName.Contains("UX533FN")
                        && !DiagnosisRoot.g_modelName.Contains("MJ401TA")
                        && !DiagnosisRoot.g_modelName.Contains("UX534FA")
                        && DiagnosisRoot.g_serVersion[0] == '2'
                        && DiagnosisRoot.g_serVersionInt >= 2014
                        && DiagnosisRoot.g_FanCounts > 0)
                    {
                        // The flag is set to 1 only when the fan item is added. Nothing here
                        // resets it to 0, so a value from an earlier call stays in place when the
                        // fan test is not added.
                        DiagnosisRoot.g_IsSupportFan = 1;
                        obserColle.Add(new HwTest.FanTestItem(obserColle.Count));
                    }
                    // System Diag
                    obserColle.Add(new HwTest.SysDiagTestItem(obserColle.Count));
                }
            }
            catch (Exception e)
            {
                // Any exception is logged with the class tag, and the items added before the
                // failure are still returned. For example, an empty g_serVersion throws at the
                // adapter check and yields an empty list.
                LogManager.WriteLine(className, "Message = " + e.Message + ", StackTrace = " + e.StackTrace);
            }

            return obserColle;
        }

        /// <summary>
        /// Follows the same adapter, memory, wireless, disk, battery and fan steps as
        /// GetEightinoneTestColle, with the same position-based indexes. It then adds software and
        /// monitoring checks in place of the system diagnosis test.
        /// </summary>
        ObservableCollection<HwTestItem> GetOneClickTestColle()
        {
            ObservableCollection<HwTestItem> obserColle = new ObservableCollection<HwTestItem>();
            try
            {
                // 如果為主機板先撈Wifi測試
                if (DiagnosisRoot.g_isMB == 1)
                {
                    // As in the eight-in-one list, a motherboard-only device gets just the Wi-Fi
                    // item at index 0.
                    obserColle.Add(new HwTest.WifiTestItem(obserColle.Count));
                }
                else
                {
                    if (DiagnosisRoot.g_serVersion[0] == '2'
                        && DiagnosisRoot.g_serVersionInt >= 2012
                        && !DiagnosisRoot.g_pcTypeHex.Equals("3")
                        && !DiagnosisRoot.g_pcTypeHex.Equals("d")
                        && !DiagnosisRoot.g_modelName.Contains("MJ401TA")
                        && !DiagnosisRoot.g_strBatteryHex.Equals("6001"))
                    {
                        // add Adapter Item
                        obserColle.Add(new HwTest.AdapterTestItem(obserColle.Count));
                    }
                    // Memory
                    obserColle.Add(new HwTest.MemTestItem(obserColle.Count));
                    // Wifi + Bt
                    if ( DiagnosisRoot.g_pcTypeHex.Equals("3"))
                    {
                        if (!DiagnosisRoot.g_wlanInfoHex.Equals("3001"))
                        {
                            obserColle.Add(new HwTest.WifiTestItem(obserColle.Count));
                        }
                        if (!DiagnosisRoot.g_BTInfoHex.Equals("4001"))
                        {
                            obserColle.Add(new HwTest.BtTestItem(obserColle.Count));
                        }
                    }
                    else
                    {
                        obserColle.Add(new HwTest.WifiTestItem(obserColle.Count));
                        if (!DiagnosisRoot.g_BTInfoHex.Equals("4001"))
                        {
                            obserColle.Add(new HwTest.BtTestItem(obserColle.Count));
                        }
                    }
                    // SSD + HDD
                    bool enableDisk = true;
                    if (DiagnosisRoot.g_pcTypeHex.Equals("3")
                        && !string.IsNullOrEmpty(DiagnosisRoot.g_oemstring2)
                        && DiagnosisRoot.g_oemstring2.Length > 20
                        && DiagnosisRoot.g_oemstring2[19] == '2')
                    {
                        enableDisk = false;
                    }
                    bool hasHdd = DiagnosisRoot.g_HasHdd;
                    if (DiagnosisRoot.g_HasSSD & enableDisk)
                    {
                        obserColle.Add(new HwTest.SSDTestItem(obserColle.Count));
                    }
                    if (hasHdd & enableDisk)
                    {
                        obserColle.Add(new HwTest.HddTestItem(obserColle.Count));
                    }
                    // Battery
                    if (!DiagnosisRoot.g_strBatteryHex.Equals("6001")
                        && !DiagnosisRoot.g_modelName.Contains("MJ401TA"))
                    {
                        obserColle.Add(new HwTest.BatteryTestItem(obserColle.Count));
                    }
                    // Fan
                    bool enableFan = true;
                    if (DiagnosisRoot.g_pcTypeHex.Equals("3"))
                    {
                        enableFan = false;
                        if (!string.IsNullOrEmpty(DiagnosisRoot.g_productName)
                            && DiagnosisRoot.g_productName.Contains("MINIPC"))
                        {
                            enableFan = true;
                        }
                    }
                    if (enableFan
                        && !DiagnosisRoot.g_modelName.Contains("FX505")
                        && !DiagnosisRoot.g_modelName.Contains("FX705")
                        && !DiagnosisRoot.g_modelName.Contains("UX534FAC")
                        && !DiagnosisRoot.g_modelName.Contains("UX533FN")
                        && !DiagnosisRoot.g_modelName.Contains("MJ401TA")
                        && !DiagnosisRoot.g_modelName.Contains("UX534FA")
                        && DiagnosisRoot.g_serVersion[0] == '2'
                        && DiagnosisRoot.g_serVersionInt >= 2014
                        && DiagnosisRoot.g_FanCounts > 0)
                    {
                        // This is the same one-way flag update as in the eight-in-one list: it is
                        // set only when the fan test is included.
                        DiagnosisRoot.g_IsSupportFan = 1;
                        obserColle.Add(new HwTest.FanTestItem(obserColle.Count));
                    }
                    // HDD碎片整理
                    if (DiagnosisRoot.g_HasHdd)
                    {
                        // This checks g_HasHdd alone, so the defragmentation item is added even
                        // when the OEM-string rule has disabled the HDD test.
                        obserColle.Add(new HwTest.HddDefragTestItem(obserColle.Count));
                    }
                    // Driver
                    obserColle.Add(new HwTest.DriverTestItem(obserColle.Count));
                    // HDD 使用量檢查
                    obserColle.Add(new HwTest.HddUsageTestItem(obserColle.Count));
                    // Process Monitor
                    obserColle.Add(new HwTest.ProcessItem(obserColle.Count));
                    // Boot Monitor
                    obserColle.Add(new HwTest.BootTestItem(obserColle.Count));
                    // Task Monitor
                    obserColle.Add(new HwTest.TaskTestItem(obserColle.Count));
                    // System Stability
                    if (DiagnosisRoot.g_serVersion[0] == '2')
                    {
                        // This is the final item, present only for a version string starting with
                        // '2'. Its index equals the number of items added before it.
                        obserColle.Add(new HwTest.SystemStabilityTestItem(obserColle.Count));
                    }
                }
            }
            catch (Exception e)
            {
                // As in the eight-in-one builder, a failure is logged and the partial list built
                // so far is returned instead of being thrown.
                LogManager.WriteLine(className, "Message = " + e.Message + ", StackTrace = " + e.StackTrace);
            }

            return obserColle;
        }

        /// <summary>
        /// Returns an empty collection. GetTestColle also uses this for any inspection type it does
        /// not recognise.
        /// </summary>
        ObservableCollection<HwTestItem> GetOtherProbTestColle()
        {
            HwTestItem[] arrColle = {
            };
            ObservableCollection<HwTestItem> obserColle = new ObservableCollection<HwTestItem>(arrColle);
            return obserColle;

        }
        
        /// <summary>
        /// Passed as the source tag to LogManager.WriteLine in both exception handlers.
        /// </summary>
        string className = "HwInspect_TestItemUtils";
    }
}
