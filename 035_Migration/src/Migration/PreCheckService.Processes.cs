/*
 * Builds the list of processes that must be closed before a migration. QueryRecords needs an admin
 * status and parses netstat text for lines whose local address uses the given port. It resolves
 * each owning PID to a name, file description and window title, through the optional
 * IProcessWatcher or, without one, the Process class. It then passes the same list to
 * CloseProcesses, which checks all running processes against the settingNames, blockedProcesses
 * and browserProcesses sets. Entries are appended through AddApplicationEntry, which shares that
 * list by ref.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Migration
{
    public sealed partial class PreCheckService : IMigrationPreCheck, IPreCheckService
    {
        /// <summary>
        /// Appends to retList and never removes; retList is expected to already hold the port-based
        /// entries from QueryRecords, so name de-duplication in AddApplicationEntry also checks
        /// against them.
        /// </summary>
        private void CloseProcesses(ref List<ProcessInfo> retList, bool processVirtualConsole, bool showPublicIp, IProcessWatcher osTaskObj)
        {
            // When ConfirmPcChange accepts the flag, a synthetic Control Panel entry is added
            // without a ProcessId; it is skipped if retList is null.
            if (ConfirmPcChange(processVirtualConsole))
            {
                if (retList != null)
                {
                    var processVirtualConsoleObj = new ProcessInfo();
                    processVirtualConsoleObj.ProcessName = "control";
                    processVirtualConsoleObj.ProcessFileDescription = "Control Panel";
                    processVirtualConsoleObj.MainWindowTitle = "Control Panel";

                    retList.Add(processVirtualConsoleObj);
                }
            }

            // The watcher, when given, supplies the process snapshot and the stop action;
            // otherwise the live process list from the Process class is read.
            var localOsTaskObj = osTaskObj != null ? osTaskObj.GetAll() : Process.GetProcesses();
            for (var loopCtr = 0; loopCtr < localOsTaskObj.Length; loopCtr++)
            {
                var process = localOsTaskObj[loopCtr];
                if (settingNames.Contains(process.ProcessName.ToString()))
                {
                    if (String.Equals(process.ProcessName.ToString(), "SystemSettings", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // An unresponsive SystemSettings process is stopped only through the
                        // watcher and is not added to the list, so without a watcher it is just
                        // logged; a responding one is reported for the user to close.
                        if (!process.Responding)
                        {
                            logger.Info(logType, "Found System setting is open and is not responding, killing settings automatically");
                            if (osTaskObj != null) osTaskObj.Stop(process);
                        }
                        else
                        {
                            AddApplicationEntry(ref retList, process.ProcessName.ToString(), process.Id, process.MainWindowTitle.ToString(), showPublicIp);
                        }
                    }
                }

                // Only processes named in blockedProcesses go further; the settings handling above
                // runs before this filter, whether or not the name is also blocked.
                if (!blockedProcesses.Contains(process.ProcessName.ToString())) continue;
                logger.Info(logType, "Found processes that need to closed before migration");
                // rundll32 is reported under the name "Control Panel", so with showPublicIp false
                // it is de-duplicated against the synthetic Control Panel entry added above.
                if (String.Equals(process.ProcessName.ToString(), "rundll32", StringComparison.InvariantCultureIgnoreCase))
                {
                    AddApplicationEntry(ref retList, "Control Panel", process.Id, process.MainWindowTitle.ToString(), showPublicIp);
                }
                else if (String.IsNullOrEmpty(process.ProcessName)) continue;
                else if (browserProcesses.Contains(process.ProcessName.ToString()))
                {
                    //ignore processes that have already exited
                    if (process.HasExited) continue;
                    AddApplicationEntry(ref retList, process.ProcessName.ToString(), process.Id, process.MainWindowTitle.ToString(), showPublicIp);
                }
                else
                {
                    AddApplicationEntry(ref retList, process.ProcessName.ToString(), process.Id, process.MainWindowTitle.ToString(), showPublicIp);
                }
            }
        }

        /// <summary>
        /// Returns an empty list when adminStatus is null or not admin; any exception while parsing
        /// or looking up is logged and the entries gathered so far are returned.
        /// </summary>
        public List<ProcessInfo> QueryRecords(int port, bool showPublicIp, string netStatOutput, AdminStatus adminStatus, IProcessWatcher osTaskObj)
        {
            logger.Info(logType, "Started GetRunningApplications on port: <#" + port + "#>");
            var showWaitCursor = false;
            var retList = new List<ProcessInfo>();
            try
            {
                if (adminStatus == null || !adminStatus.IsAdmin)
                {
                    logger.Warn(logType, "User is not in administrators group or User is not running in admin mode");
                    return retList;
                }
                logger.Info(logType, "Admin check in getrunning apps passed:" + true);

                var portString = port.ToString(CultureInfo.InvariantCulture);
                logger.Info(logType, "Netstat command exitted with exit staus");
                // netStatOutput is split on CRLF, so the text is expected in Windows line endings;
                // with bare LF it stays one line.
                var stringValues = Regex.Split(netStatOutput, "\r\n");
                for (var loopCtr = 0; loopCtr < stringValues.Length; loopCtr++)
                {
                    var currentValue = stringValues[loopCtr];
                    var retIndex = Regex.Split(currentValue, "\\s+");

                    if (retIndex.Length <= 4) continue; // lines with fewer fields hold no process information
                    if (String.Equals(retIndex[1], "Proto", StringComparison.InvariantCultureIgnoreCase)) continue; //this means its header. ignore

                    var url = Regex.Replace(retIndex[2], @"\[(.*?)\]", "1.1.1.1"); //replace IPV6 LAN IP address with a dummy IPV4 IP

                    // Only the local address (field 2) is compared, and as text, so port 80 does
                    // not match "8080".
                    if (!String.Equals(url.Split(':')[1], portString, StringComparison.InvariantCultureIgnoreCase)) continue;
                    
                    logger.Debug(logType, "Processes running on port:" + port);

                    // A last field that is not numeric makes Convert.ToInt32 throw, which ends the
                    // parse in the catch below with a partial list.
                    var processname = GetProcessName(Convert.ToInt32(retIndex.Last(), CultureInfo.CurrentCulture), osTaskObj);
                    var id = Convert.ToInt32(retIndex.Last(), CultureInfo.CurrentCulture);
                    // PID 0 and this process itself are never reported, even when they listen on
                    // the port.
                    if (id == 0) continue;
                    if (id == Process.GetCurrentProcess().Id) continue;

                    logger.Info(logType, "Found Process other than CDM running on port: <#" + port + "#> Process details: <#" + currentValue + "#>");

                    var newVal = new ProcessInfo();
                    newVal.ProcessName = processname;
                    newVal.ProcessId = id;
                    newVal.ProcessFileDescription = GetProcessFileDescription(id, osTaskObj);
                    newVal.MainWindowTitle = GetProcessMainWindowTitle(id, osTaskObj);

                    retList.Add(newVal);
                }

                logger.Info(logType, "Checking for applications which as part of Applications-To-Be-Closed-Inclusionlist");

                // showWaitCursor is always false at this point, and it is passed as the flag that
                // CloseProcesses gives to ConfirmPcChange.
                CloseProcesses(ref retList, showWaitCursor, showPublicIp, osTaskObj);

                return retList;
            }
            catch (Exception ex)
            {
                logger.ErrorFormat(logType, "Failed to Process details Exception is {0}", ex);
            }

            return retList;
        }

        private void AddApplicationEntry(ref List<ProcessInfo> retList, string processName, int processId, string processTitle, bool showPublicIp)
        {
            // With showPublicIp false, an entry whose name matches one already in the list
            // (ordinal, case-sensitive) is dropped, so only the first PID per name is kept; with
            // true, every call adds an entry.
            if (!showPublicIp && retList.Exists(item => String.Equals(item.ProcessName, processName))) return;
            var newVal = new ProcessInfo();
            newVal.ProcessName = processName;
            newVal.MainWindowTitle = processTitle;
            newVal.ProcessId = processId;
            retList.Add(newVal);
        }

        [ExcludeFromCodeCoverage]
        private string GetProcessName(int processId, IProcessWatcher osTaskObj)
        {
            var procName = "";
            try
            {
                // Any exception type not caught below, such as one thrown by the watcher,
                // propagates to QueryRecords and ends its scan.
                Process process = osTaskObj != null ? osTaskObj.FindById(processId) : Process.GetProcessById(processId);
                var procname = process.ProcessName;
                procName = procname;
                logger.DebugFormat(logType, "GetProcessName - found proc name - <#{0}#>", procName);
            }
            catch (PlatformNotSupportedException pnsEx)
            {
                logger.ErrorFormat(logType, "fetching process name Exception is {0}", pnsEx);
                return "";
            }
            catch (NotSupportedException nEx)
            {
                logger.ErrorFormat(logType, "fetching process name Exception is {0}", nEx);
                return "";
            }
            catch (ArgumentException aEx)
            {
                logger.ErrorFormat(logType, "fetching process name Exception is {0}", aEx);
                return "";
            }
            catch (InvalidOperationException ioEx)
            {
                logger.ErrorFormat(logType, "fetching process name Exception is {0}", ioEx);
                return "";
            }
            return procName;
        }

        [ExcludeFromCodeCoverage]
        private string GetProcessMainWindowTitle(int processId, IProcessWatcher osTaskObj)
        {
            var processName = "";
            try
            {
                var process = osTaskObj != null ? osTaskObj.FindById(processId) : Process.GetProcessById(processId);
                // Falls back to the process name when the window title is null, empty or
                // whitespace, as happens for processes without a visible main window.
                var procname = !String.IsNullOrWhiteSpace(process.MainWindowTitle) ? process.MainWindowTitle : process.ProcessName;
                processName = procname;
                logger.DebugFormat(logType, "GetProcessMainWindowTitle - found proc name - <#{0}#>", processName);
            }
            catch (PlatformNotSupportedException pnsEx)
            {
                logger.ErrorFormat(logType, "fetching MainWindow title Exception is {0}", pnsEx);
                return "";
            }
            catch (NotSupportedException nEx)
            {
                logger.ErrorFormat(logType, "fetching MainWindow title  Exception is {0}", nEx);
                return "";
            }
            catch (InvalidOperationException ioEx)
            {
                logger.ErrorFormat(logType, "fetching MainWindow title  Exception is {0}", ioEx);
                return "";
            }
            return processName;
        }

        [ExcludeFromCodeCoverage]
        private string GetProcessFileDescription(int processId, IProcessWatcher osTaskObj)
        {
            string procFileDescription;
            try
            {
                var process = osTaskObj != null ? osTaskObj.FindById(processId) : Process.GetProcessById(processId);
                // Uses the executable's FileDescription, or ProductName when that is null or
                // empty; the result can still be null if both are missing.
                procFileDescription = String.IsNullOrEmpty(process.MainModule.FileVersionInfo.FileDescription)
                    ? process.MainModule.FileVersionInfo.ProductName
                    : process.MainModule.FileVersionInfo.FileDescription;

                logger.DebugFormat(logType, "GetProcessFileDescription - found proc file description - <#{0}#>", procFileDescription);

            }
            catch (Win32Exception w32Ex)
            {
                // Reading MainModule raises Win32Exception when the module information of another
                // process cannot be read, for example without sufficient access rights; an empty
                // description is returned then.
                logger.ErrorFormat(logType, "Win32Exception fetching file descripton Exception is {0}", w32Ex);
                return "";
            }
            catch (PlatformNotSupportedException pnsEx)
            {
                logger.ErrorFormat(logType, "Win32Exception fetching file descripton Exception is {0}", pnsEx);
                return "";
            }
            catch (NotSupportedException nEx)
            {
                logger.ErrorFormat(logType, "Win32Exception fetching file descripton Exception is {0}", nEx);
                return "";
            }
            catch (InvalidOperationException ioEx)
            {
                logger.ErrorFormat(logType, "Failed fetching file descripton Exception is {0}", ioEx);
                return "";
            }
            return procFileDescription;
        }
    }
}
