/*
 * Reads the raw SMBIOS table block through the WMI class MSSmBios_RawSMBiosTables and splits it
 * into SMBIOStable entries. Callers must call GetRawData and then GetTables before SmBiosTables
 * holds anything. The accessors then take one table and read a system ID from its formatted bytes,
 * or dates from its strings. Each accessor rejects tables of any type other than 208 by throwing.
 * The date accessors catch that exception, along with malformed input, and return
 * DateTime.MinValue instead.
 */
using Torritix.Services.SupportAssist.DomainModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text;
using System.Xml.Serialization;
using System.Globalization;

namespace Torritix.Services.SupportAssist.SystemDetailsProvider
{
    public class SMBIOSdata
    {
        private static readonly Logger.ILogger Logger = Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(SMBIOSdata), "");
        /// <summary>
        /// Stays empty until GetRawData finds a non-null SMBiosData value; with an empty array,
        /// GetTables adds nothing.
        /// </summary>
        private byte[] _smBiosRawData;
        
        public List<SMBIOStable> SmBiosTables { get; set; }

        public SMBIOSdata()
        {
            _smBiosRawData = new byte[0];
            SmBiosTables = new List<SMBIOStable>();
        }

        public void GetRawData()
        {
            // Connects to the local root\WMI namespace, where the raw SMBIOS class is exposed; a
            // failed connection throws to the caller.
            ManagementScope scope = new ManagementScope(@"\\127.0.0.1\root\WMI");
            scope.Connect();
            ObjectQuery objectQuery = new ObjectQuery("SELECT * FROM MSSmBios_RawSMBiosTables");
            ManagementObjectSearcher objectSearcher = new ManagementObjectSearcher(scope, objectQuery);
            // If several objects are returned, the last non-null SMBiosData wins.
            foreach (ManagementObject managementObject in objectSearcher.Get())
            {
                if (managementObject["SMBiosData"] != null)
                {
                    _smBiosRawData = (byte[])managementObject["SMBiosData"];
                }
            }
        }

        public void GetTables()
        {

            // Walks the packed structures in order. Each starts with a type byte and a length byte
            // covering its whole formatted part, followed by a string set that ends with two zero
            // bytes.
            int i = 0;
            while (i < _smBiosRawData.Length)
            {
                SMBIOStable table = new SMBIOStable();
                table.TableType = _smBiosRawData[i];
                table.FormattedSectionLength = _smBiosRawData[i + 1];
                // The formatted section includes the type and length bytes, so offsets into it
                // count from the start of the structure.
                table.FormattedSection = _smBiosRawData.Skip(i).Take(table.FormattedSectionLength).ToArray();

                int unformattedSectionEnd = i + table.FormattedSectionLength;

                while (true)
                {
                    // Example: the string set "A\0B\0\0" stops the scan at its final zero pair,
                    // leaving UnformattedSection "A\0B" and moving i just past the pair. A
                    // structure with no strings has the pair right at its formatted end and gets
                    // an empty section.
                    if (_smBiosRawData[unformattedSectionEnd] == 0 && _smBiosRawData[unformattedSectionEnd + 1] == 0)
                    {
                        table.UnformattedSection = _smBiosRawData.Skip(i + table.FormattedSectionLength).Take(unformattedSectionEnd - i - table.FormattedSectionLength).ToArray();
                        i = unformattedSectionEnd + 2;
                        break;
                    }
                    unformattedSectionEnd = unformattedSectionEnd + 1;
                }
                // Strings are split on zero bytes, so "A\0B" gives ["A", "B"]; tables with no
                // strings keep the constructor's empty array.
                if (table.UnformattedSection.Length!=0)
                {
                    table.FormatedStringValues = Encoding.ASCII.GetString(table.UnformattedSection).Split('\0');
                }
                SmBiosTables.Add(table);
                
            }
        }


        /// <summary>
        /// Reads byte 6 of the formatted section as uppercase hex padded to two digits, so 10 gives
        /// "0A". When byte 6 is 254, bytes 9 and 8 are used instead, and only byte 8 is padded:
        /// byte 9 = 1 and byte 8 = 2 give "102". Sections of six or fewer bytes give an empty
        /// string.
        /// </summary>
        public string GetSystemId(SMBIOStable table)
        {
            if (table.TableType != 208)
                throw new Exception("System Id is not present in given table with type as :" + table.TableType);

            var systemId = string.Empty;
            if (table.FormattedSection.Length > 6)
            {
                if (table.FormattedSection[6] == 254)
                {
                    var code2 = table.FormattedSection[9].ToString("X");
                    systemId = code2;
                    code2 = table.FormattedSection[8].ToString("X");
                    systemId += (code2.Length == 1) ? "0" + code2 : code2;
                }
                else
                {
                    var code = table.FormattedSection[6].ToString("X");
                    systemId = (code.Length == 1) ? "0" + code : code;
                }

            }
            return systemId;
        }

        #region First PowerOn Date 
        /// <summary>
        /// Gets First Power bootup/Manufactured Date using given Table
        /// </summary>
        /// <param name="smTable">Input SMBIOStable</param>
        /// <returns></returns>
        private DateTime GetDefaultFirstBootDate(SMBIOStable smTable)
        {
            // Falls back to the first string, the same one the manufacturing date uses, when it is
            // exactly eight characters. Anything else gives DateTime.MinValue.
            if (smTable.FormatedStringValues.Length < 1 || string.IsNullOrEmpty(smTable.FormatedStringValues[0]) || smTable.FormatedStringValues[0].Length != 8)
            {
                return DateTime.MinValue;
            }
            string date = smTable.FormatedStringValues[0];
            Logger.Info("Assigning First Power bootup date as manufacture Date : " + date);
            
            DateTime dateTemp;
                
            if (DateTime.TryParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture,System.Globalization.DateTimeStyles.None, out dateTemp))
                    return dateTemp;
            
            return DateTime.MinValue;
            }

        /// <summary>
        ///  Gets First Power bootup/Manufactured Date using given Table
        /// </summary>
        /// <param name="table">Input SMBIOStable</param>
        /// <returns></returns>
        public DateTime GetSystemFirstPowerOnDate(SMBIOStable table)
        {
            try
            {
                if (table.TableType != 208)
                {
                    throw new Exception(string.Format("First Power On Date is not present in given table with type as : {0}", table.TableType));
                }

                // The second string is read as the first power-on date. If it is missing, empty or
                // not eight characters long, the first string is tried instead.
                if (table.FormatedStringValues.Length < 2 || string.IsNullOrEmpty(table.FormatedStringValues[1]) || table.FormatedStringValues[1].Length != 8)
                {
                    return GetDefaultFirstBootDate(table);
                }
                string date = table.FormatedStringValues[1];

                Logger.Info("First power bootup date is :" + date);

                DateTime dateTemp;
                    // TryParseExact with the invariant culture accepts only a yyyyMMdd string
                    // naming a real calendar date; a month of 13, for instance, gives
                    // DateTime.MinValue.
                    if (DateTime.TryParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dateTemp))
                        return dateTemp;
                    else
                        return DateTime.MinValue;
            }

            catch (Exception ex)
            {
                // Also catches the wrong-type exception above and a null table, so callers always
                // receive a DateTime.
                Logger.Error(string.Format("Exception during GetSystemFirstPowerOnDate : {0}", ex));
                return DateTime.MinValue;
            }
        }


        /// <summary>
        ///  Gets Manufacturing Date using given Table
        /// </summary>
        /// <param name="table">Input SMBIOStable</param>
        /// <returns></returns>
        public DateTime GetSystemManufacturingDate(SMBIOStable table)
        {
            try
            {
                if (table.TableType != 208)
                {
                    throw new Exception("Manufacturing Date is not present in given table with type as :" + table.TableType);
                }
                // The first string is read as the manufacturing date in yyyyMMdd form; a wrong
                // length or a missing string gives DateTime.MinValue without parsing.
                if (table.FormatedStringValues.Length < 1 || string.IsNullOrEmpty(table.FormatedStringValues[0]) || table.FormatedStringValues[0].Length != 8)
                {
                    return DateTime.MinValue;
                }
                string date = table.FormatedStringValues[0];

                Logger.Info("Manufactcuring date is : " + date);

                    DateTime dateTemp;
                    if (DateTime.TryParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dateTemp))
                        return dateTemp;
                    else
                        return DateTime.MinValue;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception during GetSystemManufacturingDate : {0}", ex.Message));
                return DateTime.MinValue;
            }
        }
        #endregion
    }

    /// <summary>
    /// Holds one parsed SMBIOS structure. The constructor's empty arrays let callers check lengths
    /// without null tests.
    /// </summary>
    public class SMBIOStable
    {
        public byte TableType { get; set; }

        public byte FormattedSectionLength { get; set; }

        public byte[] FormattedSection { get; set; }

        public byte[] UnformattedSection { get; set; }

        public string[] FormatedStringValues { get; set; }

        public SMBIOStable()
        {
            FormattedSection = new byte[0];
            UnformattedSection = new byte[0];
            FormatedStringValues = new string[0];
        }
    }
}
