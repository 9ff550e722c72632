/*
 * Publishes the application's registration, system, case and alert data as instances of classes in
 * the root\SupportAssist WMI namespace, and recompiles that namespace from a MOF file when it
 * cannot be reached. Each public update method returns early unless the commercial or ProManage
 * setting is on, reads its data through the injected data access layer, and catches and logs every
 * exception instead of rethrowing. Registration and system instances are edited in place when any
 * exist and created otherwise, while case and alert instances are deleted and rewritten on every
 * call. CheckAndRestoreWmi probes first and republishes through these same methods after a
 * restore.
 */
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Management;

namespace Torritix.Services.SupportAssist.SupportAssistWmiProvider
{
    /// <summary>
    /// Both dependencies are set by Unity property injection, so an instance must come from the
    /// container (or have DataAccess and AppSettings assigned) before any update method runs; a
    /// null property throws inside the try block and is only logged.
    /// </summary>
    public class StaticMof : IStaticMof
    {
        #region variables

        /// <summary>
        /// Torritix scope to query and update
        /// </summary>
        private readonly ManagementScope _scope = new ManagementScope("root\\SupportAssist");

        /// <summary>
        /// Instance for logger
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(StaticMof),
            Assembly.GetExecutingAssembly().GetName().Version.ToString());

        /// <summary>
        /// Command to restore WMI
        /// </summary>
        private const string RestoreWmiExe = @"wbem\mofcomp.exe";

        /// <summary>
        /// Argument to restore WMI
        /// </summary>
        private const string RestoreWmiArgument = "SupportAssist.mof";
        #endregion
        #region public interface reference
        /// <summary>
        /// property to provide the data access layer interface
        /// </summary>
        [Dependency]
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// property to provide the app settings interface
        /// </summary>
        [Dependency]
        public IAppSettings AppSettings { get; set; }
        #endregion
        #region Registration
        /// <summary>
        /// Update the Registration Status to WMi
        /// </summary>
        public void Registration()
        {
            // Any exception, whether from WMI, the database or a bad stored registration time, is
            // caught below and written to the log; nothing reaches the caller.
            try
            {
                // Only commercial or ProManage installs publish to WMI; with both flags off the
                // method writes nothing.
                if (!AppSettings.IsCommercial && !AppSettings.IsPromanage)
                    return;
                Logger.Info("Adding a registration information to WMI");
                var deviceName = DataAccess.GetDeviceDetails().Name;
                string accessToken = DataAccess.GetAppSettingValue(EAppSetting.RegAccesToken);
                string registrationTime = DataAccess.GetAppSettingValue(EAppSetting.RegistrationTime);
                // Fallback used when no registration time is stored, so RegistrationTime is
                // written as the 1970 date rather than left unset.
                DateTime registrationTimetoWmi = Convert.ToDateTime("01/01/1970");

                if (!string.IsNullOrEmpty(registrationTime))
                {
                    // The stored value is parsed as a 64-bit integer and passed to the Unix
                    // timestamp helper; a non-numeric string makes Convert.ToInt64 throw, which
                    // ends the update through the catch block.
                    var registrationTimeTowmi = ExtensionUtility.ConvertToSystemDateTimeFromUnixTimeStamp(Convert.ToInt64(registrationTime));
                    registrationTimetoWmi = registrationTimeTowmi;
                }
                ObjectQuery objectQuery = new ObjectQuery("Select * from DSA_RegistrationInformation");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(_scope, objectQuery);
                ManagementObjectCollection managementObjectCollection = searcher.Get();
                // If any DSA_RegistrationInformation instance exists, only the one whose
                // InstanceID equals the device name is updated; when instances exist but none
                // matches, nothing is written and no new instance is added.
                if (managementObjectCollection.Count > 0)
                {
                    foreach (ManagementObject obj in managementObjectCollection)
                    {
                        if (obj["InstanceID"].ToString() == deviceName)
                        {
                            // A non-empty access token counts as registered; without one the flag
                            // is cleared but the RegistrationTime already stored in WMI is left as
                            // it was.
                            if (!string.IsNullOrEmpty(accessToken))
                            {
                                obj["IsRegistrationDone"] = true;
                                obj["RegistrationTime"] = ManagementDateTimeConverter.ToDmtfDateTime(registrationTimetoWmi);
                                obj.Put();
                            }
                            else
                            {
                                obj["IsRegistrationDone"] = false;
                                obj.Put();
                            }
                        }
                    }
                }
                else
                {
                    // With no instances in the class, a fresh one keyed by device name is created,
                    // holding the registration flag and either the stored time or the 1970
                    // fallback.
                    ManagementClass objectClass = new ManagementClass(@"root\SupportAssist", "DSA_RegistrationInformation", null);
                    ManagementObject obj = objectClass.CreateInstance();
                    if (obj != null)
                    {
                        obj["InstanceID"] = deviceName;
                        obj["IsRegistrationDone"] = string.IsNullOrEmpty(accessToken) ? false : true;
                        obj["RegistrationTime"] = ManagementDateTimeConverter.ToDmtfDateTime(registrationTimetoWmi);
                        obj.Put();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("An Error occured during Updating Registration Information to WMI : " + e.Message);
            }
        }
        #endregion
        #region Case Information
        /// <summary>
        /// Update the Case Information to WMI
        /// </summary>
        public void CaseInformation()
        {
            // Case data is rebuilt rather than merged: every existing DSA_CaseInformation instance
            // is deleted first, then the current case rows are written, so cases no longer
            // returned by the database also vanish from WMI.
            try
            {
                if (!AppSettings.IsCommercial && !AppSettings.IsPromanage)
                    return;
                Logger.Info("Adding a case information to WMI");
                string deviceName = DataAccess.GetDeviceDetails().Name.ToString();
                var caseDetails = DataAccess.GetCaseInformationforWMI();
                // Reused for every case and cleared at the top of each iteration, so AlertDetails
                // carries only the current case's alerts.
                List<string> trapIdandEventId = new List<string>();
                ObjectQuery objectQuery = new ObjectQuery("Select * from DSA_CaseInformation");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(_scope, objectQuery);
                // If any step after this deletion throws, the class keeps only the cases put
                // before the failure.
                foreach (ManagementObject obj in searcher.Get())
                {
                    obj.Delete();
                }
                ManagementClass objectClass = new ManagementClass(@"root\SupportAssist", "DSA_CaseInformation", null);
                // One instance object is created once and refilled for each case; each Put writes
                // whatever property values it holds at that moment.
                ManagementObject caseObject = objectClass.CreateInstance();
                foreach (var info in caseDetails)
                {
                    trapIdandEventId.Clear();
                    if (caseObject != null)
                    {
                        caseObject["InstanceID"] = deviceName;
                        caseObject["CaseID"] = info.CaseId;
                        caseObject["Description"] = info.Title;
                        // Service request type and status text are turned into the numeric codes
                        // stored by the class, using the private mapping helpers below.
                        caseObject["Type"] = CheckCaseServiceRequestType(info.ServiceRequestType);
                        caseObject["Status"] = CheckCaseStatus(info.Status);
                        // CreatedOn goes through Convert.ToDateTime; a value that cannot be
                        // converted throws and skips all remaining cases via the catch block.
                        caseObject["CaseCreationTime"] = ManagementDateTimeConverter.ToDmtfDateTime(Convert.ToDateTime(info.CreatedOn));
                        var alertDetails = DataAccess.GetAlertDetailsforWMICase(info.CaseId);
                        // When a case has no alerts, AlertDetails is cleared. Because the
                        // instance object is reused, the array from the previous case must not
                        // be written again with this case.
                        caseObject["AlertDetails"] = null;
                        if (alertDetails.Count != 0)
                        {
                            foreach (var AlertInfo in alertDetails)
                            {
                                // Each alert becomes EventId_TrapId, so EventId 5 and TrapId 7
                                // give "5_7"; an alert whose EventId prints as an empty string
                                // contributes only its TrapId.
                                if (AlertInfo.EventId.ToString() != string.Empty)
                                {
                                    trapIdandEventId.Add(AlertInfo.EventId.ToString() + "_" + AlertInfo.TrapId.ToString());
                                }
                                else
                                {
                                    trapIdandEventId.Add(AlertInfo.TrapId.ToString());
                                }
                            }
                            caseObject["AlertDetails"] = trapIdandEventId.ToArray();
                        }
                        caseObject.Put();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("An Error occured during Updating Case status to WMI : " + e.Message);
            }
        }
        #endregion
        #region Alert Information
        /// <summary>
        /// Update the Alert Information to WMI
        /// </summary>
        public void AlertInformation()
        {
            // Works like CaseInformation: all existing DSA_AlertInformation instances are deleted,
            // then one reused instance object is filled and put once per alert row.
            try
            {
                if (!AppSettings.IsCommercial && !AppSettings.IsPromanage)
                    return;
                Logger.Info("Adding a alert information to WMI");
                string deviceName = DataAccess.GetDeviceDetails().Name.ToString();
                var alertInfo = DataAccess.GetAlertInformationforWMI();
                ObjectQuery objectQuery = new ObjectQuery("Select * from DSA_AlertInformation");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(_scope, objectQuery);
                foreach (ManagementObject obj in searcher.Get())
                {
                    obj.Delete();
                }
                ManagementClass objectClass = new ManagementClass(@"root\SupportAssist", "DSA_AlertInformation", null);
                ManagementObject alertObject = objectClass.CreateInstance();
                foreach (var info in alertInfo)
                {
                    if (alertObject != null)
                    {
                        alertObject["InstanceID"] = deviceName;
                        alertObject["TrapID"] = info.TrapId;
                        alertObject["EventID"] = info.EventId;
                        alertObject["AlertDescription"] = info.Message;
                        // TimeStamp is converted with Convert.ToDateTime and then to the DMTF
                        // datetime string WMI expects; a conversion failure stops the loop through
                        // the catch block.
                        alertObject["AlertTime"] = ManagementDateTimeConverter.ToDmtfDateTime(Convert.ToDateTime(info.TimeStamp));
                        alertObject.Put();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("An Error occured during Updating Alert status to WMI : " + e.Message);
            }
        }
        /// <summary>
        /// Publishes configuration state, warranty code and expiry, and installed version to
        /// DSA_SystemInformation, updating the instance whose Name equals the device name or
        /// creating one when the class is empty.
        /// </summary>
        public void SystemInformation()
        {
            try
            {
                if ( !(AppSettings.IsCommercial || AppSettings.IsPromanage) )
                    return;
                string deviceName = DataAccess.GetDeviceDetails().Name;
                var version = DataAccess.GetInstalledVersion();
                var tokens = DataAccess.GetTokens();
                bool isConfigurationSet = false;
                // Configuration counts as set only when tokens exist and carry a non-empty refresh
                // token; a null tokens object leaves it false.
                if (tokens != null && !string.IsNullOrEmpty(tokens.RefereshToken))
                {
                    isConfigurationSet = true;
                }
                int entitlement = 0;
                // The warranty is fetched twice, once here for the status code and once on the
                // next line for the expiry date.
                entitlement = CheckWarranty(DataAccess.GetWarranty().Status);
                DateTime entitlementExpiryDate = DataAccess.GetWarranty().ExpiryDate;
                // When the expiry is DateTime.MinValue the current local time is written as
                // EntitlementExpiryDate; any other expiry is written as is.
                string warrantyDate = ManagementDateTimeConverter.ToDmtfDateTime(DateTime.Now);
                if (entitlementExpiryDate != DateTime.MinValue)
                {
                    warrantyDate = ManagementDateTimeConverter.ToDmtfDateTime(entitlementExpiryDate);
                }
                ObjectQuery objectQuery = new ObjectQuery("Select * from DSA_SystemInformation");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(_scope, objectQuery);
                ManagementObjectCollection managementObjectCollection = searcher.Get();
                // As in Registration, instances with a different Name are left untouched, and no
                // new instance is added for this device while any instance exists.
                if (managementObjectCollection.Count > 0)
                {
                    foreach (ManagementObject obj in managementObjectCollection)
                    {
                        if (obj["Name"].ToString() == deviceName)
                        {
                            obj["IsConfigurationSet"] = isConfigurationSet;
                            obj["Entitlement"] = entitlement;
                            obj["EntitlementExpiryDate"] = warrantyDate;
                            obj["Version"] = version.ToString();
                            obj.Put();
                        }
                    }
                }
                else
                {
                    ManagementClass objectClass = new ManagementClass(@"root\SupportAssist", "DSA_SystemInformation", null);
                    ManagementObject obj = objectClass.CreateInstance();
                    if (obj != null)
                    {
                        obj["Name"] = deviceName;
                        obj["IsConfigurationSet"] = isConfigurationSet;
                        obj["Entitlement"] = entitlement;
                        obj["EntitlementExpiryDate"] = warrantyDate;
                        obj["Version"] = version.ToString();
                        obj.Put();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("An Error occured during Updating System Information to WMI : " + e.Message);
            }
        }
        #endregion
        /// <summary>
        /// To restore the WMI if it fail.
        /// </summary>
        public void CheckAndRestoreWmi(bool isFirstServiceStart)
        {
            // Restore runs only when the probe fails; on a healthy namespace the probe is the only
            // work done and no data is rewritten.
            if (!IsWmiQuerySuccess())
            {
                RestoreWmi(isFirstServiceStart);
            }
        }
        #region Private methods

        /// <summary>
        /// Function to map warranty status codes with static mof codes
        /// </summary>
        /// <returns>
        /// Returns the internal code for warranty status
        /// </returns>
        private static int CheckWarranty(EWarrantyStatus status)
        {
            // Codes do not follow the enum order: Invalid and any status not listed both map to 0,
            // and BaseWarranty and ExtendedWarranty map to 13 and 12.
            switch (status)
            {
                case EWarrantyStatus.InWarranty:
                    return 1;
                case EWarrantyStatus.OutOfWarranty:
                    return 2;
                case EWarrantyStatus.ProSupport:
                    return 3;
                case EWarrantyStatus.ProSupportPlus:
                    return 4;
                case EWarrantyStatus.ProSupportOneTime:
                    return 5;
                case EWarrantyStatus.ProSupportPlusOneTime:
                    return 6;
                case EWarrantyStatus.Invalid:
                    return 0;
                case EWarrantyStatus.PartialServiceContract:
                    return 7;
                case EWarrantyStatus.BaseWarranty:
                    return 13;
                case EWarrantyStatus.ExtendedWarranty:
                    return 12;
            }
            return 0;
        }

        /// <summary>
        /// Function to map service request type with static mof codes
        /// </summary>
        /// <returns>
        /// Returns the internal code for service request type
        /// </returns>
        private int CheckCaseServiceRequestType(EServiceRequestType requestType)
        {
            // Only SOFTWARE (1) and HARDWARE (2) have codes; every other request type is published
            // as 0.
            switch (requestType)
            {
                case EServiceRequestType.SOFTWARE:
                    return 1;
                case EServiceRequestType.HARDWARE:
                    return 2;
            }
            return 0;
        }

        /// <summary>
        /// Function to map case status with static mof codes
        /// </summary>
        /// <returns>
        /// Returns the internal code for case status
        /// </returns>
        private int CheckCaseStatus(string caseStatus)
        {
            // Matching is exact and case-sensitive on the status text, so "In Progress" gives 3
            // while "in progress" or a null status falls through to 6.
            switch (caseStatus)
            {
                case "Submitted":
                    return 0;
                case "Open":
                    return 1;
                case "ReOpen":
                    return 2;
                case "In Progress":
                    return 3;
                case "Customer Deferred":
                    return 4;
                case "Closed":
                    return 5;
            }
            return 6;
        }

        /// <summary>
        /// Query the SupportAssist class to verify WMI health
        /// </summary>
        private bool IsWmiQuerySuccess()
        {
            // Creating an instance forces the ManagementClass to bind to root\SupportAssist and
            // DSA_RegistrationInformation, so a missing namespace or class throws here and is
            // reported as needing a restore. The instance is never put, so the probe writes
            // nothing.
            try
            {
                ManagementClass objectClass = new ManagementClass(@"root\SupportAssist", "DSA_RegistrationInformation", null);
                objectClass.CreateInstance();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Issues found while trying to query WMI class, hence need to restore WMI:", ex);
                return false;
            }
        }

        /// <summary>
        /// Function to restore WMI if query fails.
        /// </summary>
        private void RestoreWmi(bool isFirstServiceStart)
        {
            try
            {
                // mofcomp is run from the system directory with a bare file name, which is
                // resolved against the working directory set to this assembly's folder, so
                // SupportAssist.mof must sit beside the assembly.
                ProcessStartInfo restoreProcessStartInfo = new ProcessStartInfo()
                {
                    FileName = Path.Combine(Environment.SystemDirectory, RestoreWmiExe),
                    Arguments = RestoreWmiArgument,
                    UseShellExecute = false,
                    WorkingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    WindowStyle = ProcessWindowStyle.Hidden,
                    RedirectStandardError = false,
                    RedirectStandardOutput = false,
                    CreateNoWindow = true,
                };

                using (Process restoreProcess = Process.Start(restoreProcessStartInfo))
                {
                    // Blocks with no time limit until mofcomp exits, so republishing below only
                    // starts after compilation has finished.
                    restoreProcess.WaitForExit();

                    // A non-zero exit code is logged as a warning and the method returns without
                    // republishing any data.
                    if (restoreProcess.ExitCode != 0)
                    {
                        Logger.Warn(string.Format(
                            "WMI restore failed as restore process exited with code {0}.", restoreProcess.ExitCode));
                        return;
                    }

                    // After a successful compile the registration and system data are written
                    // again from the database; each call still checks the commercial and ProManage
                    // flags and logs its own errors.
                    Registration();
                    SystemInformation();
                    if (!isFirstServiceStart) // No need to update since service is just starting
                    {
                        AlertInformation();
                        CaseInformation();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while executing the wmi restore command : ", ex);
            }
        }
        #endregion Private methods
    }
}
