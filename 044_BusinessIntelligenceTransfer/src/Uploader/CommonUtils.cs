/*
 * Static helpers used by the BI upload code. They read machine settings from the registry, WMI and
 * culture, probe two web sites, and build the device check code. They also record and read the
 * last BI server region and detect reparse points. The rest is housekeeping for the
 * data-collection folder: creating it, zipping .db files from past months, deleting old zips and
 * checking this month's size. Most methods catch every exception and return a default such as an
 * empty string, false or 0. IsSymbolic, IsSymbolicDir, GetDataCollectionPath,
 * CheckCreateDataCollectionPath and CheckCollectionSize catch nothing, so their errors reach the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Http;
using System.Text;
using Microsoft.Win32;

namespace BusinessIntelligenceTransfer.Uploader
{
    public class CommonUtils
    {
        /// <summary>
        /// Maps the server type to the text stored under "biregionrecord". RecordLastBIServer and
        /// GetLastBIServer index it with the enum's int value, so a value that is not a key here
        /// throws inside their catch and nothing is written or matched.
        /// </summary>
        public static readonly Dictionary<int, string> _serverRegMap = new() 
            { 
                {0, "WW" },
                {1, "CN" }
            };

        public const int OS_VERSION_LEN = 64;
        public const int CATEGORY_LEN = 1024; // ex: Antivirus;Security
        public const int DEVICE_UUID_LEN = 70;
        public const int MODEL_LEN = 64;  // ex: E403 ; X540SA ; TP300UA
        public const string MANUFACTURER_TAG = "briveria"; // BRIVERIATeK Computer Inc. , BRIVERIATek.com.
        public const string BriveriaDataCollectionPath = @"BRIVERIA\DataCollection";
        public const string BriveriaDataCollectionInnerPath = @"BRIVERIA\DataCollection\SoftwareManager";
        public const string BriveriaDataCollectionMyBRIVERIAPath = @"BRIVERIA\DataCollection\SoftwareManager\MyBRIVERIA";
        public const string BriveriaDataCollectionAppsPath = @"BRIVERIA\DataCollection\SoftwareManager\Apps";
        /// <summary>
        /// The housekeeping methods split names at '_' and parse the piece at index 1 as yyyyMM.
        /// For this format, that is the {0} slot.
        /// </summary>
        public const string DataCollectionDbNameFormat = "bidata_{0}_{1}";
        public const string DataCollectionDbSubTitle = ".db";
        public const int DataCollectionZipExpireYear = 3;
        /// <summary>
        /// 2 × 1024 × 1024 = 2,097,152 bytes. CheckCollectionSize compares this month's .db total
        /// against it.
        /// </summary>
        public const long DataCollectionSizeLimit = 2 * 1024 * 1024;
        public const string MyASUSBITrackIdNoCheck = "aE4fD9irzT5axpKKonTo2SMWiEndFhMz5/6zrD68qaQ=";
        /// <summary>
        /// Get system timezone
        /// </summary>
        /// <returns>
        /// TimeZoneKeyName, EX:  "China Standard Time", "Taipei Standard Time", "Tokyo Standard Time" .... etc
        /// </returns>
        public static string GetSystemTimeZone()
        { 
            // Stays empty when the key is missing. It also stays empty when the value is missing,
            // because ToString on null throws and the exception is caught.
            string timeZone = string.Empty;
            try
            {
                RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                RegistryKey subKey = localKey.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\TimeZoneInformation");
                if (subKey != null)
                {
                    timeZone = subKey.GetValue("TimeZoneKeyName").ToString();
                }
            }
            catch (Exception)
            {
            }

            return timeZone;
        }

        /// <summary>
        /// Get window timezone auto flag
        /// </summary>
        /// <returns>
        /// true = auto, false = manual
        /// </returns>
        public static bool GetSystemAutoTimezoneFlag()
        {
            try
            {
                RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                RegistryKey subKey = localKey.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\tzautoupdate");
                if (subKey != null)
                {
                    // EX: start 3 is auto, 4 is manual
                    int isAuto = (int)subKey.GetValue("Start");
                    if (isAuto == 3)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Get region name
        /// </summary>
        /// <returns>
        /// region name, EX:  "US", "Taiwan", "Japan" .... etc
        /// </returns>
        public static string GetSystemRegion()
        { 
            string region = string.Empty;
            try
            {
                // Reads the current-user hive, so the result reflects the account the process runs
                // under.
                RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                RegistryKey subKey = localKey.OpenSubKey(@"Control Panel\International\Geo");
                if (subKey != null)
                {
                    region = subKey.GetValue("Name").ToString();
                }
            }
            catch (Exception)
            {
            }

            return region;
        }

        /// <summary>
        /// try to send wordld wide site
        /// Codes: 200 =Success, 429 = too many requests
        /// </summary>
        /// <param name="dbiURL">WW URL</param>
        /// <returns>
        /// status
        /// </returns>
        public static bool TrySendWWSite(string dbiURL)
        {
            try
            {
                HttpClient client = new HttpClient();
                // Blocks on .Result until the request completes. A network error or timeout lands
                // in the catch and gives false.
                HttpResponseMessage response = client.GetAsync(dbiURL).Result;
                // A 429 response also counts as reachable, since the server answered.
                if (response.IsSuccessStatusCode || response.StatusCode == (HttpStatusCode)429)
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Try to send MS site (China), it will redirect to "/zh-cn/" page if it's a China IP.
        /// </summary>
        /// <returns></returns>
        public static bool TrySendMSSiteWithCNResp()
        {
            try
            {
                HttpClient client = new HttpClient();
                HttpResponseMessage response = client.GetAsync(new Uri("https://www.microsoft.com")).Result;
                // RequestMessage.RequestUri is the final address after redirects. Only a path of
                // exactly "/zh-cn/", compared in lower case, returns true.
                if (response.IsSuccessStatusCode && response.RequestMessage.RequestUri.AbsolutePath.ToLower() == "/zh-cn/")
                {
                    return true;
                }
            }
            catch (Exception)
            {

            }

            return false;
        }

        /// <summary>
        /// Gets OS language
        /// </summary>
        /// <returns>
        /// OS language, EX: zh-tw, en-us, ..etc"
        /// </returns>
        public static string GetSystemLanguage()
        {
            try
            {
                // CurrentCulture is tried first and CurrentUICulture only if that throws. The
                // invariant culture's Name is an empty string.
                return CultureInfo.CurrentCulture.Name;
            }
            catch (Exception)
            {

            }

            try
            {
                return CultureInfo.CurrentUICulture.Name;
            }
            catch (Exception)
            {

            }

            return string.Empty;
        }

        /// <summary>
        /// Gets device manufacturs
        /// </summary>
        /// <returns>
        /// Device Manufacturer string
        /// </returns>
        public static string GetManufacturerName()
        {
            try
            {
                // Queries the WMI Win32_ComputerSystem class and returns the Manufacturer of the
                // first instance it finds.
                ManagementClass mcsys = new ManagementClass("Win32_ComputerSystem");
                ManagementObjectCollection collsys = mcsys.GetInstances();

                if (collsys.Count != 0)
                {
                    foreach (ManagementObject sys in collsys)
                    {
                        return sys["Manufacturer"].ToString();
                    }
                }
            }
            catch (Exception)
            {

            }

            return string.Empty;
        }

        /// <summary>
        /// True only when the manufacturer name contains MANUFACTURER_TAG, ignoring case. An empty
        /// or whitespace name gives false.
        /// </summary>
        public static bool CheckManufacturerName()
        {
            string manuName = GetManufacturerName();

            if (!string.IsNullOrWhiteSpace(manuName))
            {
                if (!manuName.ToLower().Contains(MANUFACTURER_TAG))
                {
                    return false;
                }
            }
            else// manufacturer is empty
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The UUID from the 64-bit registry path decides alone whenever it is present. For
        /// example, if that value is "A" and the argument is "B", the result is false even if the
        /// WOW6432Node value is "B".
        /// </summary>
        public static bool CheckDeviceUUID(string deviceUUID)
        {
            // Check Type One
            string uuid = GetTypeOneUUID();
            if (!string.IsNullOrWhiteSpace(uuid))
            {
                if (deviceUUID == uuid)
                {
                    return true;
                }

                return false;
            }

            // Check TYPE 2
            uuid = GetTypeTwoUUID();
            if (!string.IsNullOrWhiteSpace(uuid))
            {
                if (deviceUUID == uuid)
                {
                    return true;
                }
            }

            return false;
        }

        private static string GetTypeOneUUID()
        {
            string uuid = string.Empty;
            try
            {
                RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                if (localKey != null)
                {
                    RegistryKey subKey = localKey.OpenSubKey(@"SOFTWARE\BRIVERIA\Config", false);
                    if (subKey != null)
                    {
                        // The cast throws for a non-string value, and the catch leaves the result
                        // as an empty string.
                        uuid = (string)subKey.GetValue("RandomUUID");
                    }
                }
            }
            catch (Exception)
            {
            }

            return uuid;
        }

        private static string GetTypeTwoUUID()
        {
            string uuid = string.Empty;
            try
            {
                RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                if (localKey != null)
                {
                    RegistryKey subKey = localKey.OpenSubKey(@"SOFTWARE\WOW6432Node\BRIVERIA\Config", false);
                    if (subKey != null)
                    {
                        uuid = (string)subKey.GetValue("RandomUUID");
                    }
                }
            }
            catch (Exception)
            {
            }

            return uuid;
        }

        /// <summary>
        /// Build Checkcode
        /// </summary>
        /// <param name="sn">The serial number of the device.</param>
        /// <param name="deviceUUID">The ID that uniquely identifies device.</param>
        /// <param name="isBriveria">output BRIVERIA flag</param>
        /// <returns>
        /// an empty string on failure
        /// or
        /// format as flow 
        /// {ManufactureField};{DeviceUUIDField};{SN}
        ///  - Manufacture (1: BRIVERIA device, 0: not BRIVERIA device)
        ///  - DeviceUUID (1: has BRIVERIA Related Info, 0: no briveria related info)
        ///  - Head of SN
        /// </returns>
        public static string BuildCheckCode(string sn, string deviceUUID, out int isBriveria)
        {
            // isBriveria stays -1 only if the manufacturer check itself throws. For example, a
            // matching manufacturer, a matching UUID and sn "ABCD1234" produce "1;1;ABCD".
            isBriveria = -1;
            try
            {
                StringBuilder sb = new StringBuilder();

                if (CheckManufacturerName())
                {
                    sb.Append("1");
                    isBriveria = 1;
                }
                else
                {
                    sb.Append("0");
                    isBriveria = 0;
                }

                sb.Append(";");

                if (CheckDeviceUUID(deviceUUID))
                {
                    sb.Append("1");
                }
                else
                {
                    sb.Append("0");
                }

                sb.Append(";");

                // Throws when sn is null or shorter than 4 characters, and the method then returns
                // an empty string. If that happens after the maker check, isBriveria has already
                // been set to 0 or 1.
                sb.Append(sn.Substring(0, 4));

                return sb.ToString();
            }
            catch (Exception)
            {

            }

            return string.Empty;
        }

        /// <summary>
        /// Record Last Seccess BI Server Type
        /// </summary>
        /// <param name="biServerType">ww=0,cn=1</param>
        /// <returns>void</returns>
        public static void RecordLastBIServer(int biServerType)
        {
            // check type
            if ((biServerType != (int)BIServerType.WW) && (biServerType != (int)BIServerType.CN))
            {
                // Any value other than the WW and CN types is ignored without touching the
                // registry.
                return;
            }

            try
            {
                RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                // Opened for writing, so this needs write access to HKLM. If BIConfig does not
                // exist, nothing is created or written.
                RegistryKey subKey = localKey.OpenSubKey(@"SOFTWARE\BRIVERIA\BIConfig", true);
                if (subKey != null)
                {
                    subKey.SetValue("biregionrecord", _serverRegMap[biServerType]);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Get Last Seccess BI Server Type
        /// </summary>
        /// <returns>ww=0,cn=1, default=0</returns>
        public static int GetLastBIServer()
        {
            // Returns CN only when the stored text equals the CN entry exactly. A missing, blank
            // or different value gives 0.
            int type = 0;
            try
            {
                RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                RegistryKey subKey = localKey.OpenSubKey(@"SOFTWARE\BRIVERIA\BIConfig");
                if (subKey != null)
                {
                    object obj = subKey.GetValue("biregionrecord");
                    if (obj != null)
                    {
                        string lastRegion = obj.ToString();
                        if (!string.IsNullOrWhiteSpace(lastRegion))
                        {
                            if (lastRegion == _serverRegMap[(int)BIServerType.CN])
                            {
                                type = (int)BIServerType.CN;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return type;
        }

        /// <summary>
        /// Symbolic Detection function
        /// </summary>
        /// <param name="fn">file path</param>
        /// <returns>bool</returns>
        public static bool IsSymbolic(string fn)
        {
            var file = new FileInfo(fn);
            // The Attributes getter throws for a path that does not exist, and nothing here
            // catches it.
            return file.Attributes.HasFlag(FileAttributes.ReparsePoint);
        }

        /// <summary>
        /// Symbolic Detection for folder
        /// </summary>
        /// <param name="fn">dir path</param>
        ///<returns>bool</returns>
        public static bool IsSymbolicDir(string fn)
        {
            // As with IsSymbolic, a missing directory makes Attributes throw to the caller. The
            // callers here check existence first or create the folder beforehand.
            var file = new DirectoryInfo(fn);
            return file.Attributes.HasFlag(FileAttributes.ReparsePoint);
        }

        /// <summary>
        /// CCBU Check
        /// </summary>
        /// <returns>bool</returns>
        public static bool GetCcbuDpcFlag()
        {
            try
            {
                RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                RegistryKey subKey = localKey.OpenSubKey(@"SOFTWARE\BRIVERIA\BRIVERIA System Control Interface");
                if (subKey != null)
                {
                    object obj = subKey.GetValue("dpc");
                    if (obj != null)
                    {
                        // The cast throws for a non-DWORD value, which yields false. Any nonzero
                        // DWORD gives true.
                        if ((int)obj == 0)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        public static string GetDataCollectionPath(bool isMyBRIVERIA)
        {
            // The root is the all-users application data folder. The subfolder depends on the
            // flag: MyBRIVERIA when true, Apps when false.
            string pathRoot = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (isMyBRIVERIA)
            {
                pathRoot = Path.Combine(pathRoot, BriveriaDataCollectionMyBRIVERIAPath);
            }
            else
            {
                pathRoot = Path.Combine(pathRoot, BriveriaDataCollectionAppsPath);
            }

            return pathRoot;
        }

        /// <summary>
        /// Creates only the folders that are missing. Directory.CreateDirectory throws on failure,
        /// and nothing catches it here.
        /// </summary>
        public static void CheckCreateDataCollectionPath(bool isMyBRIVERIA)
        {
            string pathRoot = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string innerPath = Path.Combine(pathRoot, BriveriaDataCollectionInnerPath);
            if (!Directory.Exists(innerPath))
            {
                string outerPath = Path.Combine(pathRoot, BriveriaDataCollectionPath);
                if (!Directory.Exists(outerPath))
                {
                    Directory.CreateDirectory(outerPath);
                }

                Directory.CreateDirectory(innerPath);
            }

            if (isMyBRIVERIA)
            {
                string custPath = Path.Combine(pathRoot, BriveriaDataCollectionMyBRIVERIAPath);
                if (!Directory.Exists(custPath))
                {
                    Directory.CreateDirectory(custPath);
                }
            }
            else
            {
                string appsPath = Path.Combine(pathRoot, BriveriaDataCollectionAppsPath);
                if (!Directory.Exists(appsPath))
                {
                    Directory.CreateDirectory(appsPath);
                }
            }
        }

        public static void CompressOldDbFile(string dirPath, string monthStr)
        {
            if (!Directory.Exists(dirPath))
            {
                return;
            }

            // A monthStr that is not exactly yyyyMM makes the method do nothing. When it parses,
            // it gives the first day of that month.
            if (!DateTime.TryParseExact(monthStr, "yyyyMM", null, DateTimeStyles.None, out var currentMonth))
            {
                return;
            }

            List<string> fileList = Directory.GetFiles(dirPath, "*.db").ToList();
            foreach (string fileName in fileList)
            {
                string fnEx = Path.GetFileNameWithoutExtension(fileName);
                // Names without an underscore, and names whose second piece is not yyyyMM, are
                // left untouched.
                if (fnEx.Contains("_"))
                {
                    string[] spData = fnEx.Split('_');
                    try
                    {
                        if (!DateTime.TryParseExact(spData[1], "yyyyMM", null, DateTimeStyles.None, out DateTime tgMonth))
                        {
                            continue;
                        }

                        // Subtracting one day moves to the last day of the previous month. A file
                        // from the previous month, which parses to that month's first day, is
                        // earlier and gets zipped. A file from the current month or a later month
                        // is kept.
                        if (currentMonth - TimeSpan.FromDays(1) > tgMonth)
                        {
                            // The text ".db" is replaced wherever it occurs in the path, not only
                            // in the extension.
                            CompressFile(fileName, fileName.Replace(DataCollectionDbSubTitle, ".zip"));
                            // The .db file is deleted only when the zip file was written, because
                            // CompressFile swallows its own errors.
                            if (File.Exists(fileName.Replace(DataCollectionDbSubTitle, ".zip")) && File.Exists(fileName))
                            {
                                File.Delete(fileName);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Replaces any existing zip with a single entry named after the source file. If anything
        /// fails, the partly written zip is deleted and the error is swallowed.
        /// </summary>
        public static void CompressFile(string sourcePath, string zipPath)
        {
            try
            {
                if (File.Exists(zipPath))
                {
                    File.Delete(zipPath);
                }

                string zipEntryName = Path.GetFileName(sourcePath);
                using FileStream zipToOpen = new FileStream(zipPath, FileMode.Create);
                using ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Create);
                // The using declarations are scoped to the try block, so the archive and the
                // stream are closed before the catch runs. That lets the catch delete the zip
                // file.
                archive.CreateEntryFromFile(sourcePath, zipEntryName);
            }
            catch (Exception)
            {
                try
                {
                    if (File.Exists(zipPath))
                    {
                        File.Delete(zipPath);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public static void DeleteExpiredZipFile(string dirPath)
        {
            if (!Directory.Exists(dirPath))
            {
                return;
            }

            try
            {
                DateTime tmpMonth;

                // GetExpiredDataCollectionMonth
                DateTime limitMonth = DateTime.UtcNow;
                limitMonth = limitMonth.AddYears(-3);
                tmpMonth = limitMonth.AddMonths(-1);

                // Get compressed zip file and compare month
                List<string> fileList = Directory.GetFiles(dirPath, "*.zip").ToList();
                foreach (string fileName in fileList)
                {
                    string fnEx = Path.GetFileNameWithoutExtension(fileName);
                    if (fnEx.Contains("_"))
                    {
                        string[] spData = fnEx.Split('_');
                        try
                        {
                            if (!DateTime.TryParseExact(spData[1], "yyyyMM", null, DateTimeStyles.None, out DateTime tgMonth))
                            {
                                continue;
                            }

                            if (tmpMonth > tgMonth)
                            {
                                if (File.Exists(fileName))
                                {
                                    File.Delete(fileName);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sums the sizes of top-level .db files whose second name piece equals the current UTC
        /// yyyyMM. It returns false when the total exceeds 2,097,152 bytes. For example, three
        /// files of 800,000 bytes total 2,400,000 and give false. A missing folder makes GetFiles
        /// throw to the caller.
        /// </summary>
        public static bool CheckCollectionSize(string path)
        {
            bool isUnderLimit = true;

            long totalLength = 0;
            string curYearMonth = DateTime.UtcNow.ToString("yyyyMM");
            foreach (string file in Directory.GetFiles(path, "*.db", SearchOption.TopDirectoryOnly))
            {
                string fnEx = Path.GetFileNameWithoutExtension(file);
                if (fnEx.Contains("_"))
                {
                    string[] spData;
                    try
                    {
                        spData = fnEx.Split('_');
                        if (curYearMonth != spData[1])
                        {
                            continue;
                        }
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    try
                    {
                        FileInfo fileInfo = new FileInfo(file);
                        // A file whose size cannot be read is left out of the total rather than
                        // failing the check.
                        totalLength += fileInfo.Length;
                    }
                    catch (Exception)
                    {

                    }
                }
            }

            if (totalLength > DataCollectionSizeLimit)
            {
                isUnderLimit = false;
            }

            return isUnderLimit;
        }
    }
}
