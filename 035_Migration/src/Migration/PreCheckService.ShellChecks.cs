/*
 * Finds and ends whatever holds the migration port before a migration, and registers that port's
 * inbound firewall rule. GetPreCheckMessages asks the injected IPreCheckService for the processes
 * on MagicStrings.CDMPort using a netstat command line. For a process named like Control Panel, it
 * has the session close Control Panel windows through ConfirmPcChange; it stops the other
 * processes through the IProcessWatcher. ValidateMigration runs the session's netsh-based checks,
 * then adds a TCP or a UDP discovery rule for the same port to the supplied FirewallOptions. With
 * a null session, GetPreCheckMessages queries nothing and returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using SHDocVw;
using Shell32;

namespace Migration {
    public sealed partial class PreCheckService: IMigrationPreCheck, IPreCheckService {

        /// <summary>
        /// Returns true if any shell window hosted by explorer.exe shows Control Panel or a folder
        /// beneath it; with closeWindows, it also quits each such window. Items that are not
        /// InternetExplorer objects, or whose Document is null, are skipped; Document is cast to
        /// ShellFolderViewDual2, so any other document type throws InvalidCastException.
        /// </summary>
        public bool ConfirmPcChange(bool closeWindows) {
            InternetExplorer MyExplorer = null;
            ShellWindows shellWindows = new ShellWindows();
            int currentScan = 0;
            bool returnValue = false;
            int expectedScans = 0;

            //
            // Scan through all of the open instances of Internet Explorer.
            //
            do {
                // The count is read before each pass and compared with the number of items
                // actually enumerated. If windows open or close during a pass, including those
                // quit below, the two differ and the whole scan repeats. returnValue is not reset,
                // so a match from an earlier pass still counts.
                expectedScans = shellWindows.Count;
                currentScan = 0;
                foreach (object item in shellWindows) {
                    currentScan += 1;
                    if (item != null) {
                        MyExplorer = item as InternetExplorer;
                        if (MyExplorer != null && MyExplorer.Document != null) {
                            // The host executable's file name is compared case-insensitively, so
                            // C:\Windows\EXPLORER.EXE matches but iexplore.exe does not.
                            if (!string.IsNullOrEmpty(MyExplorer.FullName) &&
                                string.Compare(Path.GetFileName(MyExplorer.FullName), "explorer.exe", true, CultureInfo.InvariantCulture) == 0) {
                                if (IsControlPanelFolder(((ShellFolderViewDual2) MyExplorer.Document).Folder)) {
                                    returnValue = true;
                                    if (closeWindows) {
                                        MyExplorer.Quit();
                                    }
                                }
                            }
                        }
                    }
                }
            } while (currentScan != expectedScans);

            return returnValue;
        }

        /// <summary>
        /// Walks from activeFrame up through ParentFolder until it reaches null, returning true at
        /// the first folder titled "All Control Panel Items" or "Control Panel" (case-insensitive),
        /// so a Control Panel subpage also counts. activeFrame must not be null, since its Title is
        /// read before any check.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private static bool IsControlPanelFolder(Shell32.Folder activeFrame) {
            Shell32.Folder item = activeFrame;
            do {
                if ((string.Compare(item.Title, "All Control Panel Items", true, CultureInfo.InvariantCulture) == 0) ||
                    (string.Compare(item.Title, "Control Panel", true, CultureInfo.InvariantCulture) == 0)) {
                    return true;
                }
                item = item.ParentFolder;
            } while (item != null);
            return false;
        }

        /// <summary>
        /// Returns the process name unchanged; no path handling is done.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private string NormalizePath(ProcessInfo activeProcess) {
            return activeProcess.ProcessName;
        }

        /// <summary>
        /// Reduces filename to its file name part, so C:\Tools\app.exe gives app.exe. If
        /// Path.GetFullPath or Path.GetFileName rejects the input with NotSupportedException or
        /// ArgumentException, the input is logged and returned unchanged.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private string SafeGetFullPath(string filename) {
                try {
                    string str = Path.GetFullPath(filename);
                    return Path.GetFileName(filename);
                } catch (NotSupportedException ex) {
                    logger.DebugFormat(logType, "Not a valid path {0} - {1}", ex, filename);
                    return filename;
                } catch (ArgumentException ex) {
                    logger.DebugFormat(logType, "Invalid Argument for get ApplicationName not supported {0}", ex);
                    return filename;
                }
            }

        /// <summary>
        /// Returns true once the rule for RegisterTCP's branch has been built and offered to
        /// allRules. It returns false if anything throws, including the session's netsh resolution
        /// and the eligibility checks.
        /// </summary>
        public bool ValidateMigration(bool RegisterTCP, IPreCheckService activeFirewallSession,
            FirewallOptions allRules) {
            try {
                string executableName = "netsh.exe";
                // netsh is addressed by full path in the system folder, such as
                // C:\Windows\System32\netsh.exe; the session combines it with the arguments into
                // the string passed to IsEligible, and a null session leaves that string empty.
                string fullExecutable = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System) +
                                        "\\" + executableName;

                string showCdmAllProfiles;
                if (activeFirewallSession == null) {
                    showCdmAllProfiles = string.Empty;
                } else {
                    showCdmAllProfiles = activeFirewallSession.ResolveAlias(fullExecutable, " advfirewall show allprofiles");
                }

                string runArguments = showCdmAllProfiles;
                bool FirewallRuleReturn = IsEligible(runArguments);

                bool FirewallTCP_Return = EvaluateChain(FirewallRuleReturn, activeFirewallSession);
                FirewallRule ruleCDM;
                int count;
                // RegisterTCP selects the single rule to add: true gives the TCP receiver rule,
                // false the UDP discovery rule. Both are inbound, use the same application path,
                // are limited to LocalSubnet and use MagicStrings.CDMPort formatted with invariant
                // culture.
                if (RegisterTCP == true) {
                    //We are adding Firewall Rule for Cloud Device Management    TCP inbound
                    FirewallRule ruleTcpReciver = new FirewallRule();
                    ruleTcpReciver.Name = "Torritix Data Manager";
                    ruleTcpReciver.ApplicationPath = "TorritixDataManager.exe";
                    ruleTcpReciver.Description = "Torritix Data Manager inbound rule for TCP";
                    ruleTcpReciver.Direction = "in";
                    {
                        count = MagicStrings.CDMPort;
                        ruleTcpReciver.Ports = count.ToString(CultureInfo.InvariantCulture);
                    }
                    ;
                    ruleTcpReciver.Protocol = MagicStrings.CDMFirewallTCP;
                    ruleTcpReciver.RemoteAddresses = "LocalSubnet";
                    ruleCDM = ruleTcpReciver;

                    logger.Debug(logType, "Adding firewall rule for NewPC CDM TCP");
                    // A null allRules leaves the rule unstored, but the method still returns true.
                    if (allRules != null) {
                        allRules.AddRule(ruleCDM);
                    }
                    ;
                } else {
                    //We are adding Firewall Rule for Cloud Device Management    UDP inbound
                    FirewallRule ruleUdpDiscovery = new FirewallRule();
                    ruleUdpDiscovery.Name = "Torritix Data Manager Discovery";
                    ruleUdpDiscovery.ApplicationPath = "TorritixDataManager.exe";
                    ruleUdpDiscovery.Description = "Torritix Data Manager inbound rule for Udp Discovery";
                    ruleUdpDiscovery.Direction = "in";
                    {
                        count = MagicStrings.CDMPort;
                        ruleUdpDiscovery.Ports = count.ToString(CultureInfo.InvariantCulture);
                    }
                    ;
                    ruleUdpDiscovery.Protocol = MagicStrings.CDMFirewallUDP;
                    ruleUdpDiscovery.RemoteAddresses = "LocalSubnet";

                    FirewallRule ruleCDM1 = ruleUdpDiscovery;
                    logger.Debug(logType, "Adding firewall rules for OldPC CDM UDP Discovery");
                    if (allRules != null) {
                        allRules.AddRule(ruleCDM1);
                    }
                    ;
                }

                return true;
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Returns the names of processes on MagicStrings.CDMPort that could not be closed; an
        /// empty list means nothing blocked the port or every blocker was stopped.
        /// </summary>
        public List<string> GetPreCheckMessages(IProcessWatcher processWatcher,
            IPreCheckService activeFirewallSession, bool allowIdleProcess = true) {
            List<string> applicationNameMatches = new List<string>();
            string executableName = "netstat.exe";
            string fullExecutable = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System) + "\\" +
                                    executableName;

            string netStadArgs;
            if (activeFirewallSession == null) {
                netStadArgs = string.Empty;
            } else {
                // netstat's -a -n -o switches list all connections and listening ports
                // numerically, with the owning process id; the resolved string and the port go to
                // the session's QueryRecords.
                netStadArgs = activeFirewallSession.ResolveAlias(fullExecutable, " -a -n -o");
            }

            AdminStatus peekType = CreateCheckResult(activeFirewallSession);

            List<ProcessInfo> processesFound =
                activeFirewallSession != null
                    ? activeFirewallSession.QueryRecords(MagicStrings.CDMPort, true, netStadArgs, peekType, processWatcher)
                    : null;

            if (processesFound != null) {
                foreach (var match in processesFound) {
                    // A process whose name starts with "control" is not stopped or reported; the
                    // session's ConfirmPcChange closes Control Panel windows instead. This
                    // StartsWith is case-sensitive and uses the current culture.
                    if (match.ProcessName.StartsWith("control")) {
                        if (activeFirewallSession != null) {
                            activeFirewallSession.ConfirmPcChange(true);
                        }
                        continue;
                    } else {
                        // Process id 0 is the System Idle Process. When allowIdleProcess is false
                        // it is skipped; otherwise it continues to the lookup below like any other
                        // id.
                        if (!allowIdleProcess) {
                            if (match.ProcessId == 0) {
                                logger.Debug(logType, "Found Process Idle running on discovery port");
                                continue;
                            }
                        }
                    }

                    Process pidActive = null;
                    try {
                        //
                        // Find the process running on this port.
                        //
                        pidActive = processWatcher != null
                            ? processWatcher.FindById(match.ProcessId)
                            : null;

                        if (pidActive != null) {
                            if (!pidActive.HasExited) {
                                //
                                // Try to close it.
                                //
                                processWatcher.Stop(pidActive);

                                // A zero timeout only polls without waiting, so a process is added
                                // to the result only through the exception handlers below.
                                var checkDidClose = processWatcher.WaitForExit(pidActive, 0);
                            }
                        } else {
                            logger.Debug(logType, "Process trying to fetch has already been killed");
                        }
                    } catch (Win32Exception ex) {
                        // For this exception and the next two, a process that was found gets a
                        // further 500 ms to exit; its name is added to the list only if it is
                        // still running after that.
                        if (pidActive != null) {
                            if (!pidActive.WaitForExit(500)) {
                                logger.Debug(logType, "Could not close application:", ex);
                                applicationNameMatches.Add(pidActive != null ? pidActive.ProcessName : string.Empty);
                            }
                        }
                    } catch (NotSupportedException ex) {
                        if (pidActive != null) {
                            if (!pidActive.WaitForExit(500)) {
                                applicationNameMatches.Add(pidActive != null ? pidActive.ProcessName : string.Empty);
                                logger.Debug(logType, "Could not close application:", ex);
                            }
                        }
                    } catch (InvalidOperationException ex) {
                        if (pidActive != null) {
                            if (!pidActive.WaitForExit(500)) {
                                logger.Debug(logType, "Could not close application:", ex);
                                applicationNameMatches.Add(pidActive != null ? pidActive.ProcessName : string.Empty);
                            }
                        }
                    } catch (ArgumentException ex) {
                        // An ArgumentException is treated as meaning the process is already gone,
                        // so it is only logged and never added to the list.
                        logger.Debug(logType, "Application has already been killed", ex);
                    }
                }
            }

            return applicationNameMatches;
        }
    }
}
