/*
 * Builds a heartbeat message as a dynamic ExpandoObject from the request details and an optional
 * data vault summary log. CreateJsonHeartBeat is the only public entry. When upload is off it
 * fills only a small MetaData block. Otherwise it adds device metadata and an Information block,
 * then walks the alerts, disk size, memory and CPU buckets and scan results to build one status
 * string and a semicolon-joined description. The private helpers each reduce one input to a single
 * value, and no state is shared between calls apart from the static logger.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.TorritixDataVaultProvider;
using TorritixDataVault = Torritix.Services.SupportAssist.TorritixDataVaultProvider.TorritixDataVault;
using Microsoft.Win32;

namespace Torritix.Services.SupportAssist.HeartBeatService
{
    /// <summary>
    /// Stateless static class; every method works only on its arguments, the registry and
    /// application settings.
    /// </summary>
    public static class HeartBeatConversion
    {
        /// <summary>
        /// Logger instance for logging
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(HeartBeatConversion), "");

        /// <summary>
        /// Method to compute severity
        /// </summary>
        /// <param name="Severity"></param>
        /// <returns></returns>
        private static string Severity(ESeverity Severity)
        {
            // The empty start value is never returned, because every path through the switch
            // assigns a label.
            string Sev = string.Empty;

            switch (Severity)
            {
                case ESeverity.Error:
                    Sev = "Error";
                    break;
                case ESeverity.Warning:
                    Sev = "Warning";
                    break;
                // Informational and any other enum value, including an undefined one, fall through
                // to the default label.
                case ESeverity.Informational:
                default:
                    Sev = "Informational";
                    break;
            }

            return Sev;
        }

        /// <summary>
        /// Method to Compute CPU usage
        /// </summary>
        /// <param name="ddvSummaryInfo"></param>
        /// <returns></returns>
        private static int ComputeCPUUsage(
            TorritixDataVault.DCSA_Summary_Log ddvSummaryInfo)
        {

            // Stays 0 when Hardware_Info is null or every bucket is zero, and the caller then
            // leaves HighCPUUsage out of the message.
            int cpuUsage = 0;

            try
            {
                // The checks run from the highest bucket down, and the first non-zero one wins.
                // For example, CPU_80_100_Pct = 0 and CPU_60_80_Pct = 3 gives 80. Since the caller
                // flags only values above 80, only the 100 result adds "High CPU Usage".
                if (ddvSummaryInfo.Hardware_Info != null)
                {
                    if (ddvSummaryInfo.Hardware_Info.CPU_80_100_Pct > 0)
                    {
                        cpuUsage = 100;
                    }
                    else if (ddvSummaryInfo.Hardware_Info.CPU_60_80_Pct > 0)
                    {
                        cpuUsage = 80;
                    }
                    else if (ddvSummaryInfo.Hardware_Info.CPU_40_60_Pct > 0)
                    {
                        cpuUsage = 60;
                    }
                    else if (ddvSummaryInfo.Hardware_Info.CPU_20_40_Pct > 0)
                    {
                        cpuUsage = 40;
                    }
                    else if (ddvSummaryInfo.Hardware_Info.CPU_1_20_Pct > 0)
                    {
                        cpuUsage = 20;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and swallowed, so the method returns 0 rather than
                // failing the heartbeat.
                Logger.Error("Unexpected exception occured while computing CPU usage" + e);
            }

            return cpuUsage;
        }

        /// <summary>
        /// Method to Compute Memory usge
        /// </summary>
        /// <param name="ddvSummaryInfo"></param>
        /// <returns></returns>
        private static double ComputeMemUsage(
            TorritixDataVault.DCSA_Summary_Log ddvSummaryInfo)
        {
            // Acts as a threshold in MB taken from the bucket checks below, not a measured amount.
            double memUsageMB = 0;
            double memUsagePercent = 0;

            // With no Hardware_Info the result stays 0, which the caller treats as "no memory
            // data".
            if (ddvSummaryInfo.Hardware_Info != null)
            {
                // System_RAM_GB is scaled to MB so it can be compared with the MB thresholds, for
                // example 8 GB becomes 8192 MB.
                double totalSystemMemoryMB = ddvSummaryInfo.Hardware_Info.System_RAM_GB * 1024;

                // These checks are independent ifs, not else-ifs. Each one that holds overwrites
                // memUsageMB, so the final value is the threshold of the last listed bucket whose
                // percentage is zero. If no bucket is zero it stays 0.
                if (ddvSummaryInfo.Hardware_Info.AvailMem_0_256MB_Pct == 0)
                {
                    memUsageMB = 0;
                }
                if (ddvSummaryInfo.Hardware_Info.AvailMem_256_512MB_Pct == 0)
                {
                    memUsageMB = 256;
                }
                if (ddvSummaryInfo.Hardware_Info.AvailMem_512_768MB_Pct == 0)
                {
                    memUsageMB = 512;
                }
                if (ddvSummaryInfo.Hardware_Info.AvailMem_768_1024MB_Pct == 0)
                {
                    memUsageMB = 768;
                }
                if (ddvSummaryInfo.Hardware_Info.AvailMem_1024_1280MB_Pct == 0)
                {
                    memUsageMB = 1024;
                }
                if (ddvSummaryInfo.Hardware_Info.AvailMem_1280_1536MB_Pct == 0)
                {
                    memUsageMB = 1280;
                }
                if (ddvSummaryInfo.Hardware_Info.AvailMem_1536_1792MB_Pct == 0)
                {
                    memUsageMB = 1536;
                }
                if (ddvSummaryInfo.Hardware_Info.AvailMem_1792_2048MB_Pct == 0)
                {
                    memUsageMB = 1792;
                }
                if (ddvSummaryInfo.Hardware_Info.AvailMem_2048_2304MB_Pct == 0)
                {
                    memUsageMB = 2048;
                }
                if (ddvSummaryInfo.Hardware_Info.AvailMem_2304_2560MB_Pct == 0)
                {
                    memUsageMB = 2304;
                }
                if (ddvSummaryInfo.Hardware_Info.AvailMem_2560_2816MB_Pct == 0)
                {
                    memUsageMB = 2560;
                }
                if (ddvSummaryInfo.Hardware_Info.AvailMem_2816_3072MB_Pct == 0)
                {
                    memUsageMB = 2816;
                }
                if (ddvSummaryInfo.Hardware_Info.AvailMem_GT3072MB_Pct == 0)
                {
                    memUsageMB = 3072;
                }

                // Treats the threshold as the amount left over. For example, 8192 MB total with
                // only AvailMem_GT3072MB_Pct at zero gives (8192 - 3072) / 8192 * 100 = 62.5. The
                // caller flags values above 80.
                memUsagePercent = ((totalSystemMemoryMB - memUsageMB) / totalSystemMemoryMB) * 100;
            }

            return memUsagePercent;
        }

        /// <summary>
        /// Method to get Windows updated time
        /// </summary>
        /// <returns></returns>
        private static DateTime GetWindowsUpdatedTime()
        {
            try
            {
                // Registry.GetValue returns null when the key is missing, and returns the supplied
                // default when the key exists but LastSuccessTime does not. Here that default is
                // DateTime.MinValue rendered as a string.
                var value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\Results\Download", "LastSuccessTime", Convert.ToString(DateTime.MinValue));
                if (value != null)
                {
                    // A value equal to the default string means LastSuccessTime was absent, so it
                    // is parsed back unshifted instead of being offset.
                    if (!Equals(value, Convert.ToString(DateTime.MinValue)))
                    {
                        // Shifts the parsed time by the local UTC offset at the current moment,
                        // the same adjustment applied to the boot time in CreateJsonHeartBeat.
                        TimeSpan offset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
                        return Convert.ToDateTime(value) + offset;
                    }
                    else
                    {
                        return Convert.ToDateTime(value);
                    }
                }
                // Reached only when the key itself is missing.
                return DateTime.MinValue;
            }
            catch (Exception ex)
            {
                // Parse or registry failures are logged at Info level and return MinValue, so a
                // bad value never aborts the heartbeat.
                Logger.Info(string.Format("returning default date. {0}", ex));
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Method to compute virus scan results
        /// </summary>
        /// <param name="ScanResult"></param>
        /// <returns></returns>
        private static string ComputeSoftwareVirusScanStatus(List<ScanResult> softwareScanDetails)
        {
            // Default when the list has no completed scan with detections.
            string softwareVirusScanStatus = "Not Detected";

            foreach (ScanResult scan in softwareScanDetails)
            {
                // Only scans whose FinalResult contains "Complete" and that found at least one
                // virus count toward the status.
                if (scan.FinalResult.Contains("Complete") &&
                    scan.VirusDetected > 0)
                {
                    softwareVirusScanStatus = "Detected";
                    // Each matching scan overwrites the status, so the last matching scan in list
                    // order decides between the two labels. For example, a cleaned scan followed
                    // by one with 1 detected and 0 deleted ends as "Detected".
                    if (scan.VirusDeleted == scan.VirusDetected)
                    {
                        softwareVirusScanStatus = "Detected & Cleaned";
                    }
                }
            }

            return softwareVirusScanStatus;
        }

        /// <summary>
        /// Method to compute malware scan results
        /// </summary>
        /// <param name="ScanResult"></param>
        /// <returns></returns>
        private static string ComputeSoftwareMalwareScanStatus(List<ScanResult> softwareScanDetails)
        {
            // Same rules as the virus status, applied to the spyware counters.
            string softwareMalwareScanStatus = "Not Detected";

            foreach (ScanResult scan in softwareScanDetails)
            {
                if (scan.FinalResult.Contains("Complete") &&
                    scan.SpywareDetected > 0)
                {
                    softwareMalwareScanStatus = "Detected";
                    // As with viruses, the last completed scan with detections decides whether the
                    // result reads cleaned.
                    if (scan.SpywareDeleted == scan.SpywareDetected)
                    {
                        softwareMalwareScanStatus = "Detected & Cleaned";
                    }
                }
            }

            return softwareMalwareScanStatus;
        }

        /// <summary>
        /// Method to create Heart beat Json to be sent to the server.
        /// </summary>
        /// <param name="hbRequestDetails"></param>
        /// <param name="ddvSummaryInfo"></param>
        /// <returns></returns>
        public static Object CreateJsonHeartBeat(HBRequestDetails hbRequestDetails,
            TorritixDataVault.DCSA_Summary_Log ddvSummaryInfo)
        {
            try
            {
                // Any exception in the block below is caught at the end, and the method returns
                // null instead of a partial message.
                Logger.Info("Inside CreateJsonHeartBeat - Creating the Heartbeat");

                // creating an expando object to add the header values for Heartbeat message.

                dynamic heartBeatMessage = new ExpandoObject();

                // List of failurtes/problems that would be added to the eventlog description

                List<string> Failures = new List<string>();               

                // creating the metadata section of the heartbeat message

                heartBeatMessage.MetaData = new ExpandoObject();

                // checking for the UploadSetting ( opt Out )

                if (!hbRequestDetails.UploadSetting)
                {
                    // With upload off, MetaData carries only schema version, time, EULA = false
                    // and InstallID. There is no Information block, Status or Description.
                    heartBeatMessage.MetaData.SchemaVersion = (double)1.1;

                    heartBeatMessage.MetaData.UTCDate = DateTime.UtcNow;

                    heartBeatMessage.MetaData.EULA = false;

                    heartBeatMessage.MetaData.InstallID = hbRequestDetails.DeviceDetails.InstallID;
                }
                else
                {
                    // updating heartbeat message device details 

                    // updating the schema version in heartbeat message

                    heartBeatMessage.MetaData.SchemaVersion = (double)1.1;
                    heartBeatMessage.MetaData.AgentVersion = hbRequestDetails.DeviceDetails.Version;

                    // updating the service tag, model and registration status
                    heartBeatMessage.MetaData.ServiceTag = hbRequestDetails.DeviceDetails.ServiceTag;
                    heartBeatMessage.MetaData.Model = hbRequestDetails.DeviceDetails.Model;
                    heartBeatMessage.MetaData.Registered = hbRequestDetails.IsRegistered;

                    heartBeatMessage.MetaData.OSVersion = hbRequestDetails.DeviceDetails.osVersion;
                    heartBeatMessage.MetaData.SPVersion = hbRequestDetails.DeviceDetails.osSPVersion;

                    // overall status of the heartbeat
                    string heartBeatStatus = "Informational";

                    // UTCDate is taken here, while Information.LocalDate is read separately later,
                    // so the two can differ slightly.
                    heartBeatMessage.MetaData.UTCDate = DateTime.UtcNow;

                    // EULA set to true
                    heartBeatMessage.MetaData.EULA = true;

                    // updating the install id
                    heartBeatMessage.MetaData.InstallID = hbRequestDetails.DeviceDetails.InstallID;
                    // ClientType depends only on IsPromanage.
                    heartBeatMessage.MetaData.ClientType = ApplicationConfiguration.AppSettings.IsPromanage
                                                               ? ClientType.ProManage.ToString()
                                                               : ClientType.ouncbd.ToString();

                    // The nested conditional checks IsPromanage first, so a ProManage install is
                    // Corporate even when IsCommercial is also set. Otherwise the result is
                    // Commercial or Consumer.
                    heartBeatMessage.MetaData.ClientSubType = ApplicationConfiguration.AppSettings.IsPromanage
                                                                  ? ClientSubType.Corporate.ToString()
                                                                  : ApplicationConfiguration.AppSettings.IsCommercial ? ClientSubType.Commercial.ToString() : ClientSubType.Consumer.ToString();
                    // updating the BIOS Version. 

                    heartBeatMessage.MetaData.BIOSVersion = hbRequestDetails.DeviceDetails.biosVersion;

                    // updating the device information

                    heartBeatMessage.Information = new ExpandoObject();

                    heartBeatMessage.Information.LocalDate = DateTime.Now;

                    DateTime lastboottime = hbRequestDetails.DeviceDetails.lastBootUpTime;

                    // The offset is taken for the current moment and added whatever the
                    // DateTimeKind of lastBootUpTime. For example, an offset of +02:00 moves a
                    // 06:00 boot time to 08:00.
                    TimeSpan offset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);

                    heartBeatMessage.Information.LastBootUpDate = lastboottime + offset;

                    // Holds DateTime.MinValue when the registry key is missing or unreadable.
                    heartBeatMessage.Information.WindowsUpdatedRunDate = GetWindowsUpdatedTime();


                    heartBeatMessage.Information.ApplicationCrashesLast24hrs = hbRequestDetails.ApplCrash;

                    Logger.Info(string.Format("Inside CreateJsonHeartBeat -  Number of Alerts is {0}",
                        hbRequestDetails.Alerts != null ? hbRequestDetails.Alerts.Count : 0));

                    // Alerts and SRs to be utilized for generating the eventlog description
                    if (hbRequestDetails.Alerts != null && hbRequestDetails.Alerts.Count != 0)
                    {
                        // These three flags are gathered across all alerts and decide the status
                        // only after the loop ends.
                        int BSODCount = 0;

                        bool HardwareFailureAlert = false;

                        bool IsAutoCaseEnabled = false;

                        // Alerts are present , parsing for each alerts

                        foreach (Alert alert in hbRequestDetails.Alerts)
                        {
                            //BSOD alerts are not added to the alert status; they are counted
                            //and the count is added to the heartbeat as BSODCount24hrs.

                            if (alert.TrapId == "5B811466-32B7-438F-A153-129257C58370")          //if this is BSOD alert
                            {
                                // increment alertCount by 1.
                                BSODCount++;
                            }
                            else
                            {
                                // updating the alert in the json file.

                                String alertString = string.Format("{0}-{1}{2}",
                                    String.IsNullOrEmpty(alert.Commodity) ? "Other" : alert.Commodity,
                                    alert.TrapId, alert.EventId);
                                // The key is the commodity (or "Other"), a dash, then TrapId and
                                // EventId joined with no separator. For example, Battery, T1 and 7
                                // give "Battery-T17".
                                Logger.Info(string.Format("Inside CreateJsonHeartBeat -  Alert Information {0}", alertString));

                                // The key is written through the dictionary indexer, so a second
                                // alert with the same key replaces the first alert's details.
                                IDictionary<string, object> alertDetails = new ExpandoObject();
                                ((IDictionary<string, object>)heartBeatMessage.Information)[alertString] = alertDetails;

                                // adding the source of the alert ( WMI Alert or DDV Alert )

                                alertDetails.Add("Source", alert.EventSource);

                                // Only the exact source "DDV" counts as predictive. Every other
                                // source is reported as a diagnostics failure.
                                if (alert.EventSource.Equals("DDV"))
                                {
                                    alertDetails.Add("Type", "PredictiveFailure");   // Torritix Data Vault ( PREDICTIVE FAILURES )
                                }
                                else
                                {
                                    alertDetails.Add("Type", "DiagnosticsFailure");  // Diagnostics
                                }

                                // HardDisk, SSD, Battery, Memory as PREDICTIVE FAILURE to be added straight away and updated in ELP
                                if (!string.IsNullOrEmpty(alert.Commodity) && 
                                    (
                                      alert.Commodity.Equals("SSD") ||
                                      alert.Commodity.Equals("HardDrive") ||
                                      alert.Commodity.Equals("Battery") ||
                                      alert.Commodity.Equals("Memory")
                                    )
                                   )
                                {
                                    // These four commodities are always reported as Error,
                                    // whatever the alert's own severity, and they mark the batch
                                    // as a hardware failure.
                                    alertDetails.Add("Status", "Error");

                                    HardwareFailureAlert = true;
                                }
                                else
                                {
                                    // Other commodities keep their own severity, translated to a
                                    // label by Severity.
                                    alertDetails.Add("Status", Severity(alert.Severity));
                                }
                            }

                            // eventlog for failures
                            if (IsAutoCaseEnabled == false)
                                IsAutoCaseEnabled = ((string.Compare(alert.AutoCaseType, "ENABLED", true) == 0) ? true : false);
                        }

                        // Runs when no alert was a hardware-commodity alert, including a batch
                        // made only of BSOD alerts. IsAutoCaseEnabled is also set by BSOD alerts,
                        // because that check sits outside the if/else.
                        if (hbRequestDetails.Alerts.Count > 0 && HardwareFailureAlert == false)
                        {
                            if (IsAutoCaseEnabled == true)
                            {
                                heartBeatStatus = "Warning";
                                Failures.Add("Hardware Failure detected");
                            }
                            else
                            {
                                heartBeatStatus = "Informational";
                                Failures.Add("Informational");
                            }
                        }

                        // adding the BSOD count to the eventlog
                        if (BSODCount > 0)
                        {
                            // The count is added only when non-zero, so BSODCount24hrs is absent
                            // from the message otherwise.
                            heartBeatMessage.Information.BSODCount24hrs = BSODCount;
                            Failures.Add(string.Format("System recorded {0} BSOD", BSODCount));
                        }

                        // looking for critical failures for updating status of heartbeat to the server.

                        if (hbRequestDetails.Alerts.Count > 0 & HardwareFailureAlert == true)
                        {
                            Logger.Info("Inside CreateJsonHeartBeat -  Hardware failure detected");

                            if (IsAutoCaseEnabled == true)
                            {
                                heartBeatStatus = "Error";
                                Failures.Add("Critical Hardware Failure detected");
                            }
                            else
                            {
                                heartBeatStatus = "Informational";
                                Failures.Add("Informational");
                            }
                        }
                        else if (BSODCount > 3)
                        {
                            Logger.Info(string.Format("Inside CreateJsonHeartBeat -  BSOD Count since last heart beat is {0}",
                                BSODCount));
                            heartBeatStatus = "Warning";
                        }
                    }
                    else if (Failures.Count == 0)
                    {
                        heartBeatStatus = "Informational";
                        Failures.Add("No Failures detected");
                    }

                    // size of the disk updated in the eventlog
                    double _diskSize = Convert.ToDouble(hbRequestDetails.DeviceDetails.diskSize) / 1024 / 1024 / 1024; // bytes to GB

                    // The number is divided three times by 1024, converting bytes to GB. For
                    // example, 5368709120 bytes gives "5.00 GB", which is below 10 and adds "Low
                    // System Disk Space".
                    heartBeatMessage.Information.SystemDriveFreeSpace = string.Format("{0:0.00} GB", _diskSize);

                    if (_diskSize < 10)
                    {
                        Failures.Add("Low System Disk Space");
                    }

                    if (ddvSummaryInfo != null)
                    {
                        // Memory and CPU values go into the message only when they are above zero,
                        // so a summary with no usable buckets adds nothing.
                        double usedMem = ComputeMemUsage(ddvSummaryInfo);
                        if (usedMem > 0)
                        {
                            heartBeatMessage.Information.HighMemUsage = usedMem;
                            if (usedMem > 80)
                            {
                                Failures.Add("High Memory Usage");
                            }
                        }
                        int cpuUsage = ComputeCPUUsage(ddvSummaryInfo);
                        if (cpuUsage > 0)
                        {
                            heartBeatMessage.Information.HighCPUUsage = cpuUsage;
                            if (cpuUsage > 80)
                            {
                                Failures.Add("High CPU Usage");
                            }
                        }
                    }

                    // Scan results are handled last. The status assignment below therefore
                    // replaces any status set by the alert logic.
                    if (hbRequestDetails.SoftwareScanDetails != null && hbRequestDetails.SoftwareScanDetails.Count != 0)
                    {
                        //form scan complete details
                        string VirusScanStatus = ComputeSoftwareVirusScanStatus(hbRequestDetails.SoftwareScanDetails);
                        heartBeatMessage.Information.AV = VirusScanStatus;

                        string MalwareScanStatus = ComputeSoftwareMalwareScanStatus(hbRequestDetails.SoftwareScanDetails);
                        heartBeatMessage.Information.Malware = MalwareScanStatus;
                        // Set to 1 whenever any scan result exists.
                        heartBeatMessage.Information.AVApplications = 1;

                        // Either status without "Not" means something was detected, even if it was
                        // cleaned, and that gives Warning.
                        if (!VirusScanStatus.Contains("Not") || !MalwareScanStatus.Contains("Not"))
                        {
                            heartBeatStatus = "Warning";
                        }

                        Failures.Add(string.Format("Virus was {0} and Spyware was {1}", VirusScanStatus, MalwareScanStatus));
                    }

                    // updating the eventlog 

                    string eventLog = Failures[0];

                    // Joins the entries in the order they were added. For example, ["No Failures
                    // detected", "Low System Disk Space"] becomes "No Failures detected; Low
                    // System Disk Space".
                    for (int i = 1; i < Failures.Count; i++)
                    {
                        eventLog = eventLog + "; " + Failures[i];
                    }

                    // updating the heartbeat status
                    heartBeatMessage.MetaData.Status = heartBeatStatus;

                    // updating the eventlog description
                    heartBeatMessage.MetaData.Description = eventLog;
                }
                Logger.Info("Exiting CreateJsonHeartBeat");

                // Returned as Object, so callers get the ExpandoObject with whichever members the
                // chosen branch added.
                return heartBeatMessage;
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Error while creating HeartBeat Message : {0}", e));
                // Callers receive null on any failure and must check for it before sending.
                return null;
            }
        }
    }
}
