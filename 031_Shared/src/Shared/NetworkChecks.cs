/*
 * Gathers facts about a Windows machine: its power source and battery level, its network
 * connectivity, its OS product name, and which installed programs match given names. Battery data
 * comes from the Forms power status and is stored in a BatteryInfo as invariant-culture strings,
 * which CheckBatteryLevel parses back into a message and code. Network detection matches the
 * System.Net interfaces to the connected networks from the Code Pack network list manager by
 * adapter GUID, and for a wireless match also parses netsh output. CheckNetworkDetails and
 * GetNetworkStatus both reduce that result to connected or not connected, and registry reads go
 * through ReadRegistryValue, which turns failures into empty strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Net;

namespace Shared
{
    public static class NetworkChecks
    {
        /// <summary>
        /// One logger shared by every method here, obtained with an empty name; each call also
        /// passes declaringType as its source.
        /// </summary>
        private static readonly ILogger logger = LogManager.Instance.GetLogger(string.Empty);
        /// <summary>
        /// Resolved once during static initialization to NetworkChecks itself, since the static
        /// field initializer runs inside this class.
        /// </summary>
        private static readonly Type declaringType = MethodBase.GetCurrentMethod().DeclaringType;

        /// <summary>
        /// Get the power source and the battery percentage of the PC
        /// </summary>
        /// <returns>Power line status code and battery percentage in string</returns>
        public static BatteryInfo GetPowerStatus()
        {
            int batterySourceCode;
            float batteryPercentage;
            // PowerLineStatus is Offline = 0, Online = 1 or Unknown = 255, so the int cast yields
            // those numbers, which CheckBatteryLevel later compares as the strings "0" and "1".
            batterySourceCode = (int)SystemInformation.PowerStatus.PowerLineStatus;

            batteryPercentage = SystemInformation.PowerStatus.BatteryLifePercent;
            // BatteryLifePercent is a fraction from 0 to 1, so 0.42 becomes about 42 here.
            batteryPercentage = batteryPercentage * 100;
            BatteryInfo batteryInfo = new BatteryInfo();
            // Invariant culture keeps a '.' decimal separator, so the double.Parse with
            // InvariantCulture in CheckBatteryLevel reads the value back on any locale.
            batteryInfo.PowerStatus = batterySourceCode.ToString(CultureInfo.InvariantCulture);
            batteryInfo.BatteryPercentage = batteryPercentage.ToString(CultureInfo.InvariantCulture);
            return batteryInfo;
        }

        /// <summary>
        /// Reads the name and the security of the connected Wi-Fi network
        /// </summary>
        /// <returns></returns>
        private static WifiDetails GetNetworkDetails2()
        {
            // Returned with default fields when the adapter is disconnected, no State line is
            // found, or a SecurityException occurs.
            var output = new WifiDetails();

            try
            {
                string strCmdText;
                strCmdText = "netsh.exe";
                System.IO.StreamWriter myStreamWriter = null;
                System.IO.StreamReader myStreamReader = null;
                System.IO.StreamReader myErrorStreamReader = null;
                // Blocks on Wait until the process helper hands back the redirected streams, so
                // the output can be read synchronously below.
                ProcessManager.StartProcessAsync(Environment.SystemDirectory + "\\" + strCmdText, " wlan show interfaces ", Encoding.UTF8, out myStreamWriter, out myStreamReader, out myErrorStreamReader).Wait();
                string result = myStreamReader != null ? myStreamReader.ReadToEnd() : string.Empty;
                if (myStreamReader != null) myStreamReader.Close();
                if (myStreamWriter != null) myStreamWriter.Close();
                if (myErrorStreamReader != null) myErrorStreamReader.Close();

                // Splitting on NewLine and dropping empty entries lets the State line be found by
                // a plain per-line search.
                var data = result?.Split(
                    new[] { System.Environment.NewLine },
                    StringSplitOptions.RemoveEmptyEntries);

                var aa = data?.FirstOrDefault(c => c.Contains("State"));
                // Only the first line containing "State" (case-sensitive) is checked, and any text
                // with "disconnected" in it counts as not connected; "State : connected" passes.
                if (!string.IsNullOrEmpty(aa) && !aa.Contains("disconnected"))
                {
                    // Each search cuts the whole output from the first case-insensitive occurrence
                    // of its label, so each string begins at that label's line.
                    string authentication = result?.Substring(result.IndexOf("Authentication", StringComparison.InvariantCultureIgnoreCase));
                    string networkName = result?.Substring(result.IndexOf("SSID", StringComparison.InvariantCultureIgnoreCase));
                    authentication = authentication?.Substring(networkName.IndexOf(":", StringComparison.InvariantCultureIgnoreCase));
                    // Skips the ": " separator with Substring(2, ...) and stops at the first "\n";
                    // Trim removes the "\r" left by Windows line endings.
                    authentication = authentication?.Substring(2, authentication.IndexOf("\n", StringComparison.InvariantCultureIgnoreCase) - 2).Trim();
                    // Worked example: "SSID : HomeNet\r\n..." becomes ": HomeNet\r\n..." after the
                    // colon search, then "HomeNet\r" after Substring(2, len - 2), and "HomeNet"
                    // after Trim.
                    networkName = networkName?.Substring(networkName.IndexOf(":", StringComparison.InvariantCultureIgnoreCase));
                    networkName = networkName?.Substring(2, networkName.IndexOf("\n", StringComparison.InvariantCultureIgnoreCase) - 2).Trim();
                    output.WifiName = networkName;
                    logger.FormatError(declaringType, "Wifi Authentication: {0}", authentication);
                    // Authenticated keeps its default when no authentication text was parsed;
                    // otherwise any value without "Open" (case-sensitive) counts as secured.
                    if (!string.IsNullOrEmpty(authentication))
                    {
                        output.Authenticated = !authentication.Contains("Open");
                    }
                    logger.LogError(declaringType, "Connected to Wifi Network");
                    return output;
                }
            }
            catch (System.Security.SecurityException ex)
            {
                // Only SecurityException is handled here; other exceptions propagate to
                // GetNetworkDetails, whose general catch logs them and returns what it has so far.
                logger.LogInfo(declaringType, "Error occurred while getting network details", ex);
            }
            return output;
        }

        /// <summary>
        /// Check if connected to wifi,ethernet or not
        /// </summary>
        /// <returns></returns>
        public static NetworkInfo GetNetworkDetails()
        {
            // Both parts are created up front so callers can read LanInfo and WifiInfo without
            // null checks even when nothing is detected or an exception occurs.
            NetworkInfo networkInfo = new NetworkInfo();
            networkInfo.WifiInfo = new WifiDetails();
            networkInfo.LanInfo = new LanDetails();
            NetworkInfo response = networkInfo;
            try
            {
                // Fetched once before the adapter loop and limited to networks at the Connected
                // level, so only live networks can match an adapter.
                NetworkCollection networkCollection = NetworkListManager.GetNetworks(NetworkConnectivityLevels.Connected);
                //check all active network interface
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {

                    // Adapters that are not Up are skipped even if a network still lists them.
                    if (adapter.OperationalStatus == OperationalStatus.Up)
                    {
                        switch (adapter.NetworkInterfaceType)
                        {
                            case NetworkInterfaceType.Tunnel:
                            case NetworkInterfaceType.Loopback:
                                // Tunnel and loopback adapters never set LAN or Wi-Fi details.
                                break; //ignore the network within the system with no valid physical adapters
                            default:
                                {
                                    foreach (var network in networkCollection)
                                    {
                                        foreach (var networkConnection in network.Connections)
                                        {
                                            string adapterId = adapter.Id;
                                            // adapter.Id is a braced GUID string, so removing the
                                            // first and last characters gives the plain form that
                                            // Guid.ToString produces; "{ab12-...}" becomes
                                            // "AB12-...".
                                            adapterId = adapterId.Substring(1, adapterId.Length - 2);
                                            adapterId = adapterId.ToUpper(CultureInfo.InvariantCulture);
                                            if (adapterId.Equals(
                                                    networkConnection.AdapterId.ToString().ToUpper(CultureInfo.InvariantCulture),
                                                    StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                // With several matches, each later adapter
                                                // overwrites the values set by earlier ones, so the
                                                // last matching wireless and wired adapters win.
                                                if (adapter.NetworkInterfaceType ==
                                                    NetworkInterfaceType.Wireless80211)
                                                {
                                                    logger.LogError(declaringType, "PC connected to WiFi");
                                                    response.WifiInfo = GetNetworkDetails2();
                                                    // A non-empty WifiInfo.Type is what
                                                    // CheckNetworkDetails and GetNetworkStatus treat as
                                                    // a Wi-Fi connection, so it must be set after the
                                                    // netsh details replace WifiInfo.
                                                    response.WifiInfo.Type = networkConnection.Network.Category.ToString();
                                                }
                                                else
                                                {
                                                    // Every matched adapter that is not 802.11 wireless,
                                                    // including types other than Ethernet, is recorded
                                                    // as LAN with the fixed type "Authenticated".
                                                    logger.LogDebug(declaringType, "PC Connected to Ethernet");
                                                    response.LanInfo.LanName = networkConnection.Network.Name;
                                                    response.LanInfo.Type = "Authenticated";
                                                }
                                            }
                                        }
                                    }
                                    break;
                                }
                        }
                    }
                }

                return response;

            }
            catch (System.Net.NetworkInformation.NetworkInformationException ex)
            {
                logger.LogInfo(declaringType, "Could not get network information", ex);
                return response;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                logger.LogInfo(declaringType, "COM Exception, try again", ex);
                return response;
            }
            catch (CdmException ex)
            {
                logger.LogInfo(declaringType, "CDM exception occured", ex);
                return response;
            }
            catch (Exception ex)
            {
                // The catch-all also receives exceptions thrown by GetNetworkDetails2, so a parse
                // failure there ends detection for the remaining adapters.
                logger.LogInfo(declaringType, "Could not get network details ErrorCode: 2460", ex);
                return response;
            }
        }

        /// <summary>
        /// Check if PC is connected to network
        /// </summary>
        /// <returns></returns>
        public static bool CheckNetworkDetails()
        {
            var networkDetails = GetNetworkDetails();
            // The nested checks return false only when the LAN name and the Wi-Fi type are both
            // empty; a Wi-Fi name without a type does not count as connected.
            if (string.IsNullOrEmpty(networkDetails.LanInfo.LanName))
                if (string.IsNullOrEmpty(networkDetails.WifiInfo.Type))
                {
                    logger.LogInfo(declaringType, "Checking network details, pc connected to network:" + false);
                    return false;
                }
            logger.LogError(declaringType, "Checking network details, pc connected to network:" + true);
            return true;
        }
        /// <summary>
        /// Returns a message and a code: 0 when on AC power, 2464 when on battery at or above the
        /// configured threshold, and 2465 in every other case.
        /// </summary>
        public static Tuple<string, int> CheckBatteryLevel()
        {
            var powerStatusInfo = GetPowerStatus();
            logger.LogDebug(declaringType, "Battery source code  is " + powerStatusInfo.PowerStatus);
            // "1" is PowerLineStatus.Online.
            if (powerStatusInfo.PowerStatus.Equals("1", StringComparison.InvariantCultureIgnoreCase))
            {
                return new Tuple<string, int>("User PC Connected to AC Power Source", 0);
            }
            else if (powerStatusInfo.PowerStatus.Equals("0", StringComparison.InvariantCultureIgnoreCase))
            {
                // Example: 42.4% rounds to 42; with a threshold setting of 20 this returns 2464,
                // and with 50 it falls through to 2465. A setting that is not an integer makes
                // int.Parse throw out of this method.
                if (Math.Round(double.Parse(powerStatusInfo.BatteryPercentage, CultureInfo.InvariantCulture)) >= int.Parse(AppSettingsManager.GetSettings(Toggle.Disabled, "CriticalBatteryPercentage", true), CultureInfo.InvariantCulture))
                {
                    return new Tuple<string, int>("System is not plugged to AC Power source", 2464);
                }
            }
            return new Tuple<string, int>("Battery Percentage is at a critical level", 2465);
        }
        public static NetworkStatus GetNetworkStatus()
        {
            // Uses the same connected test as CheckNetworkDetails, but calls GetNetworkDetails
            // itself, so network detection runs again.
            var result = GetNetworkDetails(); // there wont be a possibility that it will be NULL

            if (string.IsNullOrEmpty(result.LanInfo.LanName))
                if (string.IsNullOrEmpty(result.WifiInfo.Type))
                {
                    return new NetworkStatus
                    {
                        Condition = false,
                        Message = "System is not connected to any network.",
                        ErrorCode = 2482
                    };
                }
            // Both LAN and Wi-Fi fields are copied whatever kind of connection was found, so
            // either group may be empty or default.
            return new NetworkStatus
            {
                Condition = true,
                Message = "User PC Connected to a network",
                LanNetworkName = result.LanInfo.LanName,
                LanSecurityState = result.LanInfo.Type,
                WifiCategory = result.WifiInfo.Type,
                Name = result.WifiInfo.WifiName,
                WifiSecurityState = result.WifiInfo.Authenticated
            };
        }
        /// <summary>
        /// Check if PC is running Windows 8,8.1 or 10
        /// </summary>
        /// <returns></returns>
        public static bool IsWindowsSupported()
        {
            // An empty name, returned when the registry read fails, matches none of the checks and
            // gives false.
            String strWindowsName = GetWindowsProductName();
            logger.FormatError(declaringType, "Windows Name is: <#{0}#>", strWindowsName);
            // A substring test on the registry product name, so any edition text around "Windows
            // 10" or "Windows 8" is accepted.
            if (strWindowsName.Contains("Windows 10"))
                return true;
            if (strWindowsName.Contains("Windows 8"))
                return true;
            return strWindowsName.Contains("Windows 8.1");
        }
        /// <summary>
        /// Tries getting a registry value, if the registry key can't be obtained,
        /// it will return an empty string
        /// </summary>
        /// <param name="path"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string ReadRegistryValue(string path, string name)
        {
            try
            {
                // Opens under HKEY_LOCAL_MACHINE in the registry view of the current process, so a
                // 32-bit process may be redirected to the 32-bit view.
                var key = Registry.LocalMachine.OpenSubKey(path);
                // A missing key gives ""; a missing value gives null from GetValue, which
                // Convert.ToString turns into "" as well.
                if (key == null) return "";
                return Convert.ToString(key.GetValue(name));
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Getting the full OS name with the service pack
        /// </summary>
        /// <returns></returns>
        public static string GetWindowsVersion()
        {
            string ProductName = GetWindowsProductName();
            // CSDVersion holds the service pack text and is often absent, which makes it "".
            string CSDVersion = ReadRegistryValue(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CSDVersion");

            if (!string.IsNullOrEmpty(ProductName))
            {
                // The "Microsoft " prefix is added only when missing, and the service pack is
                // appended with a space: "Windows 7 Professional" and "Service Pack 1" give
                // "Microsoft Windows 7 Professional Service Pack 1".
                return (ProductName.StartsWith("Microsoft", StringComparison.InvariantCultureIgnoreCase) ? "" : "Microsoft ")
                    + ProductName + (string.IsNullOrEmpty(CSDVersion) ? "" : (" " + CSDVersion));
            }

            // An empty product name gives "" even when a CSDVersion exists.
            return "";
        }

        /// <summary>
        /// Getting the OS Name
        /// </summary>
        /// <returns></returns>
        public static string GetWindowsProductName()
        {
            return ReadRegistryValue(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName");
        }


        /// <summary>
        /// Searches the currently installed Programs in the System and compares them with the given list.
        /// If a program from the List matches a program that is found, then that program will be added to the given HashSet.
        /// </summary>
        public static void FindInstalledProducts(List<string> searchedPrograms, ref HashSet<string> hs)
        {
            try
            {
                string displayName;
                // Four uninstall locations are searched in order: the current user, the 64-bit and
                // 32-bit machine views, and the Wow6432Node path through the default view; any
                // that fail to open stay null and are skipped.
                RegistryKey rk1 = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", false);

                using (RegistryKey localMachine = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
                {
                    RegistryKey rk2 = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", false);

                    using (RegistryKey localMachine32 = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32))
                    {
                        RegistryKey rk3 = localMachine32.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", false);

                        RegistryKey rk4 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall", false);

                        // A null list adds nothing, and a null hs makes the search run without
                        // recording anything.
                        if (searchedPrograms != null)
                            foreach (string program in searchedPrograms)
                            {
                                // programFound stops later locations from being searched once a
                                // location matches, so each search term adds at most one display
                                // name: the first match in location order.
                                bool programFound = false;
                                if (rk1 != null)
                                {
                                    string[] subKeys = rk1.GetSubKeyNames();
                                    foreach (string sk in subKeys)
                                    {
                                        // Only the display name is lowercased, so search terms
                                        // must already be lowercase to match; "Foo Antivirus Plus"
                                        // contains the term "foo". Subkeys without a string
                                        // DisplayName are skipped.
                                        displayName = rk1.OpenSubKey(sk).GetValue("DisplayName") as string;
                                        if (!string.IsNullOrEmpty(displayName))
                                            if (displayName.ToLower().Contains(program))
                                            {
                                                programFound = true;
                                                // HashSet ignores a name that is already present, so
                                                // two terms that match the same product add it once.
                                                hs?.Add(displayName);
                                                break;
                                            }
                                    }
                                }
                                if (rk2 != null && !programFound)
                                {
                                    string[] subKeys = rk2.GetSubKeyNames();
                                    foreach (string sk in subKeys)
                                    {
                                        displayName = rk2.OpenSubKey(sk).GetValue("DisplayName") as string;
                                        if (!string.IsNullOrEmpty(displayName))
                                            if (displayName.ToLower().Contains(program))
                                            {
                                                programFound = true;
                                                hs?.Add(displayName);
                                                break;
                                            }
                                    }
                                }
                                if (rk3 != null && !programFound)
                                {
                                    string[] subKeys = rk3.GetSubKeyNames();
                                    foreach (string sk in subKeys)
                                    {
                                        displayName = rk3.OpenSubKey(sk).GetValue("DisplayName") as string;
                                        if (!string.IsNullOrEmpty(displayName))
                                            if (displayName.ToLower().Contains(program))
                                            {
                                                programFound = true;
                                                hs?.Add(displayName);
                                                break;
                                            }
                                    }
                                }
                                if (rk4 != null && !programFound)
                                {
                                    string[] subKeys = rk4.GetSubKeyNames();
                                    foreach (string sk in subKeys)
                                    {
                                        displayName = rk4.OpenSubKey(sk).GetValue("DisplayName") as string;
                                        if (!string.IsNullOrEmpty(displayName))
                                            if (displayName.ToLower().Contains(program))
                                            {
                                                programFound = true;
                                                hs?.Add(displayName);
                                                break;
                                            }
                                    }
                                }
                            }
                    }
                }
            }
            catch (System.ObjectDisposedException ex)
            {
                // Every handler only logs, so callers never see an exception, and an exception
                // partway through leaves the names found so far in hs.
                logger.FormatInfo(declaringType, "The exception is caught {0}", ex);
            }
            catch (ArgumentNullException ex)
            {
                logger.FormatInfo(declaringType, "The exception is caught {0}", ex);
            }
            catch (System.UnauthorizedAccessException ex)
            {
                logger.FormatInfo(declaringType, "The exception is caught {0}", ex);
            }
            catch (System.IO.IOException ex)
            {
                logger.FormatInfo(declaringType, "The exception is caught {0}", ex);
            }
            catch (Exception ex)
            {
                logger.FormatInfo(declaringType, "The exception is caught {0}", ex);
            }
        }

        /// <summary>
        /// Returns the installed programs that match the searched security programs:
        /// adaware,spybot,norton,bitdefender,bullguard,kaspersky,totalav,pc protect,avast,avg,malwarebytes,
        /// scanguard,trend micro,eset,panda,sophos,360 total security,zonealarm,mcafee
        /// </summary>
        /// <returns></returns>
        public static HashSet<string> GetInstalledSecuritySoftware()
        {
            // Filled by FindInstalledProducts, so the set may be empty when nothing matches or the
            // registry search fails.
            HashSet<string> HashSet = new HashSet<string>();
            List<string> searchPrograms = new List<string>();
            // Terms are lowercase substrings because FindInstalledProducts compares them with
            // lowercased display names, and a short term matches any display name that contains
            // it.
            searchPrograms.Add("adaware");
            searchPrograms.Add("spybot");
            searchPrograms.Add("norton");
            searchPrograms.Add("bitdefender");
            searchPrograms.Add("bullguard");
            searchPrograms.Add("kaspersky");
            searchPrograms.Add("totalav");
            searchPrograms.Add("pc protect");
            searchPrograms.Add("avast");
            searchPrograms.Add("avg");
            searchPrograms.Add("malwarebytes");
            searchPrograms.Add("scanguard");
            searchPrograms.Add("trend micro");
            searchPrograms.Add("eset");
            searchPrograms.Add("panda");
            searchPrograms.Add("sophos");
            searchPrograms.Add("360 total security");
            searchPrograms.Add("zonealarm");
            searchPrograms.Add("mcafee");
            // Passed by ref, but FindInstalledProducts only adds to the set and never replaces it.
            FindInstalledProducts(searchPrograms, ref HashSet);
            return HashSet;
        }
    }
}
