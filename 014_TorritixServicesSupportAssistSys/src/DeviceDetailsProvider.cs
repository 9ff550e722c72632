/*
 * Collects a description of the local Windows machine and returns it as a DeviceDetails object.
 * The first successful call reads the WMI classes for the operating system, BIOS and computer
 * system. It also sums free space on fixed drives and parses SMBIOS data for a system ID and two
 * dates, storing everything in instance fields that later calls reuse. IP address, country and
 * time zone are read again on every call. The three SMBIOS methods share one lazily built
 * SMBIOSdata instance, so the raw tables are read once per provider.
 */
using System;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Torritix.Services.SupportAssist.DomainModel;
using System.IO;
using Torritix.Services.SupportAssist.UtilityFiles;
using System.Globalization;

namespace Torritix.Services.SupportAssist.SystemDetailsProvider
{
    public class DeviceDetailsProvider : IDeviceDetailsProvider
    {
        private static readonly Logger.ILogger Logger = Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(DeviceDetailsProvider), "");
        #region Private Variables
        private string _osName;
        private string _computerName;
        private string _company;
        private const string Type = "UNKN"; //Hardcoded as this value is not getting fetched from anywhere
        private string _model;
        private string _serviceTag;
        /// <summary>
        /// Set only after every read below finishes without an exception. Until then each
        /// GetDeviceDetails call repeats the whole read, and fields filled by an earlier failed
        /// attempt keep their values.
        /// </summary>
        private bool _isInitialized = false;
        private string _version;
        private string _systemId;
        private string _platform;
        private string _systemType = string.Empty;
        private string _processor = string.Empty;
        private string _systemRam = string.Empty;
        private DateTime _firstBootDate;
        private DateTime _manufacturingDate;
        private string _biosVersion;
        private string _osVersion;
        private string _osSPVersion;
        private DateTime _lastBootUpTime;
        /// <summary>
        /// Holds the total free bytes on ready fixed drives as a decimal string, not the capacity
        /// of any disk.
        /// </summary>
        private string _diskSize;
        /// <summary>
        /// Created by whichever SMBIOS method runs first and reused by the others, so the raw
        /// tables are fetched and parsed at most once per instance.
        /// </summary>
        private SMBIOSdata smbios;
        private string _servicePack;
        private string _manufacturerCode;
        /// <summary>
        /// Holds the unprefixed BIOS serial number; it is set only when the platform matches an
        /// entry in the manufacturer list, and otherwise stays null.
        /// </summary>
        private string _serialNumber;
        private const string _lenovoManufacturerName = "LENOVO";
        private const string _hpManufacturerName = "HP";
        /// <summary>
        /// First entry of the computer system's OEM string array, used as the platform when the
        /// manufacturer name is blank.
        /// </summary>
        private string _OEM_Manufacturer;
        #endregion

        /// <summary>
        /// Gets device Details
        /// </summary>
        /// <returns></returns>
        public DeviceDetails GetDeviceDetails()
        {
            // The WMI and SMBIOS reads run only until one attempt completes. After that, only the
            // per-call values (IP, country, time zone) are refreshed.
            if (!_isInitialized)
            {
                try
                {
                    _version = Convert.ToString(Assembly.GetAssembly(typeof(DeviceDetailsProvider)).GetName().Version);
                    ManagementObjectSearcher os = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                    ManagementObjectSearcher cs = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem");
                    ManagementObjectSearcher bs = new ManagementObjectSearcher("Select * From Win32_BIOS");
                    long freeDiskSpace;
                    
                    // If WMI returns several objects, each of these loops keeps the values of the
                    // last one.
                    foreach (ManagementBaseObject objMgmt in os.Get())
                    {
                        // The WMI Name property holds several '|'-separated parts; only the first
                        // part, the OS caption, is kept.
                        _osName = Convert.ToString(objMgmt["name"]).Split('|')[0];
                        _computerName = Convert.ToString(objMgmt["csname"]);
                        _company = Convert.ToString(objMgmt["Organization"]);
                        // An empty Organization falls back to the computer name.
                        if (string.IsNullOrEmpty(_company))
                        {
                            _company = _computerName;
                        }
                        _osVersion = Convert.ToString(objMgmt["Version"]);
                        _osSPVersion = Convert.ToString(objMgmt["ServicePackMajorVersion"]);
                        // LastBootUpTime arrives as a CIM datetime string and is converted to a
                        // local DateTime.
                        _lastBootUpTime = ManagementDateTimeConverter.ToDateTime(objMgmt["LastBootUpTime"].ToString());
                        
                    }

                    foreach (ManagementBaseObject objMgmtBs in bs.Get())
                    {
                        // The BIOS serial number becomes the service tag, which the manufacturer
                        // lookup below may prefix.
                        _serviceTag = Convert.ToString(objMgmtBs["serialnumber"]);
                        _biosVersion = Convert.ToString(objMgmtBs["SMBIOSBIOSVersion"]);
                    }

                    foreach (ManagementBaseObject objMgmtCs in cs.Get())
                    {
                        _model = Convert.ToString(objMgmtCs["model"]);
                        _platform = Convert.ToString(objMgmtCs["Manufacturer"]);
                        _OEM_Manufacturer = GetOEM_Manufacturer(objMgmtCs);
                    }

                    // Must run after the BIOS and computer system loops because it reads
                    // _serviceTag and _platform, and it may rewrite _serviceTag.
                    GetNonTorritixSystemInfo(_platform);

                    freeDiskSpace = 0;
                    // Removable, network and not-ready drives are skipped. Example: two ready
                    // fixed drives with 100 and 50 bytes free give "150".
                    foreach (DriveInfo drive in DriveInfo.GetDrives())
                    {
                        if (drive.IsReady && drive.DriveType == DriveType.Fixed)
                        {
                            freeDiskSpace = freeDiskSpace + drive.AvailableFreeSpace;
                        }
                    }
                    _diskSize = Convert.ToString(freeDiskSpace);


                    // These three calls share the smbios field, so only the first one builds and
                    // parses the tables.
                    _firstBootDate = GetSystemFirstPowerOnDate();
                    _systemId = GetSystemId();
                    _manufacturingDate = GetSystemManufacturingDate();
                    _isInitialized = true;
                    _servicePack = _osSPVersion;

                }
                catch (System.Exception ex)
                {
                    // Failures are logged at Info level and swallowed. The method still returns
                    // whatever fields were filled, and _isInitialized stays false so the next call
                    // tries again.
                    Logger.Info("Exception occurred while reading device details:" + ex.Message);
                }
                //Pass the values
            }
            // Example: a blank model with system ID "0A" gives Model "OEM_0A". Dates equal to the
            // fixed comparison date are replaced with DateTime.MinValue, the same value the SMBIOS
            // readers return when no date is found.
            return new DeviceDetails()
            {
                IPAddress = GetIpAddress(),
                Country = RegionInfo.CurrentRegion.DisplayName,
                TimeZone = TimeZone.CurrentTimeZone.StandardName,
                Name = _computerName,
                Model = string.IsNullOrWhiteSpace(_model) ? "OEM_" + _systemId : _model,
                OperatingSystem = _osName,
                Company = _company,
                Type = Type,
                ServiceTag = _serviceTag,
                SerialNumber = _serialNumber,
                Version = _version,
                SystemType = _systemType,
                Processor = _processor,
                SystemRam = _systemRam,
                SystemId = _systemId,
                Platform = string.IsNullOrWhiteSpace(_platform) ? _OEM_Manufacturer : _platform,
                ManufacturerCode = _manufacturerCode,
                ManufacturingDate = _manufacturingDate == new DateTime(2007, 03, 03) ? DateTime.MinValue : _manufacturingDate,

                FirstBootDate = _firstBootDate == new DateTime(2007, 03, 03) ? DateTime.MinValue : _firstBootDate,
                osVersion = _osVersion,
                osSPVersion = _osSPVersion,
                biosVersion = _biosVersion,
                lastBootUpTime = _lastBootUpTime,
                diskSize = _diskSize,
                ServicePack=_servicePack

            };
        }

        #region First Power bootup/Manufactured Date
        /// <summary>
        /// Gets SMBIOS BIOS 1st poweron date and parses it to readable.
        /// </summary>
        /// <returns></returns>
        public DateTime GetSystemFirstPowerOnDate()
        {
            try
            {
                // Lazily builds the shared parser. If GetRawData throws, the field is already set
                // with no tables, so later calls skip the read and return the default.
                if (smbios == null)
                {
                    smbios = new SMBIOSdata();
                    smbios.GetRawData();
                    smbios.GetTables();
                }

                if (smbios.SmBiosTables != null && (smbios.SmBiosTables).Any())
                {
                    Logger.Debug(string.Format("SmBios tables count : {0}", smbios.SmBiosTables.Count));
                    // Uses the first table of type 208. When none exists, FirstOrDefault yields
                    // null, and the SMBIOSdata method catches the resulting error and returns
                    // DateTime.MinValue.
                    return smbios.GetSystemFirstPowerOnDate(smbios.SmBiosTables.FirstOrDefault(x => x.TableType == 208));
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error Occured while getting ManufacturingDate from BIOS" + ex.Message);
            }
            // Reached when no tables were parsed or an exception escaped the parser.
            return DateTime.MinValue;
        }

        public DateTime GetSystemManufacturingDate()
        {
            try
            {
                if (smbios == null)
                {
                    smbios = new SMBIOSdata();
                    smbios.GetRawData();
                    smbios.GetTables();
                }

                if (smbios.SmBiosTables != null && (smbios.SmBiosTables).Any())
                {
                    // The same type 208 table supplies the manufacturing date; a missing table
                    // again ends in DateTime.MinValue inside SMBIOSdata.
                    return smbios.GetSystemManufacturingDate(smbios.SmBiosTables.FirstOrDefault(x => x.TableType == 208));
                }
            }

            catch (Exception ex)
            {
                Logger.Error("Error Occured while getting ManufacturingDate from BIOS" + ex.Message);
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Gets SMBIOS BIOS system ID and parses it to readable.
        /// </summary>
        /// <returns>String value of the system ID.</returns>
        public string GetSystemId()
        {
            try
            {
                if (smbios == null)
                {
                    smbios = new SMBIOSdata();
                    smbios.GetRawData();
                    smbios.GetTables();
                }

                if (smbios.SmBiosTables != null && (smbios.SmBiosTables).Any())
                {
                    // With no type 208 table, the null argument makes SMBIOSdata.GetSystemId
                    // throw; the catch below logs it and the method returns an empty string.
                    return smbios.GetSystemId(smbios.SmBiosTables.FirstOrDefault(x => x.TableType == 208));
                }
            }

            catch (Exception ex)
            {
                Logger.Error("Error Occured while getting systemId from BIOS" + ex.Message);
            }
            return "";
        }

        #endregion
        ///<summary>
        /// Gets ip address
        /// </summary>
        /// <returns></returns>
        public string GetIpAddress()
        {
            try
            {
                var objIpAdd = Dns.GetHostEntry(Environment.MachineName);

                var addressList = objIpAdd.AddressList;

                // Only the first IPv4 address of the resolved host entry is returned. A host with
                // no IPv4 address, or a failed lookup, gives an empty string.
                var select = addressList.FirstOrDefault(i => i.AddressFamily == AddressFamily.InterNetwork);
                return select != null ? Convert.ToString(select) : string.Empty;
            }
            catch (Exception ex)
            {
                Logger.Error("Error Occured while getting GetIpAddress" + ex.Message);
            }
            return string.Empty;
        }

        private string GetOEM_Manufacturer(ManagementBaseObject objMgmtCs)
        {
            try
            {
                // An empty OEM string array makes the index throw, and the catch turns that into
                // an empty result.
                if (objMgmtCs["OEMStringArray"] != null)
                    return ((string[])objMgmtCs["OEMStringArray"])[0];
            }
            catch (Exception ex)
            {
                Logger.Error("Error Occured while getting OEM Manufacturer" + ex.Message);
            }

            return string.Empty;
        }

        private void GetNonTorritixSystemInfo(string platform)
        {
            // Picks the first list entry whose key, compared in upper case, starts the platform
            // name. Example: platform "Abc Corp" and key "abc" match.
            String strManufacturerCode = ApplicationConstant.NonTorritixManufacturerList.FirstOrDefault(item => platform.ToUpper().StartsWith(item.Key.ToUpper())).Value;
            // Example: code "XY" with BIOS serial "123" gives SerialNumber "123", ServiceTag
            // "XY-123" and ManufacturerCode "XY". Without a code, all three keep their previous
            // values.
            if (!string.IsNullOrEmpty(strManufacturerCode))
            {
                _serialNumber = _serviceTag;
                _serviceTag = strManufacturerCode + "-" + _serviceTag;
                _manufacturerCode = strManufacturerCode;
            }

          
        }

        
    }
}
