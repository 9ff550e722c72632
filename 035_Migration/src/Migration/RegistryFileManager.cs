/*
 * Exports a registry branch to a .reg file and later imports it back, protecting the file with an
 * HMAC. ValidateActivation runs a reg query command through the command runner and passes its text
 * listing to ReadConfigValue, which rewrites it in .reg syntax. It then optionally edits the text,
 * computes the HMAC, and writes the file. VerifyChecksums recomputes the HMAC over the file's
 * bytes and runs reg import only when one of the supplied HMACs matches. Both sides derive the key
 * the same way, from the first 32 characters of MigrationSettings.SharedSecret. The remaining
 * members are null-tolerant wrappers over RegistryKey.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Migration
{
    public sealed class RegistryFileManager : IRegistryAccess
    {
        /// <summary>
        /// Produces the HMACs for both export and import; only CalculateHmac is used here.
        /// </summary>
        private readonly SettingsEncryptor _hmac = new SettingsEncryptor();
        private readonly PathBuilder _pathBuilder = new PathBuilder();
        /// <summary>
        /// Runs the reg query and reg import command strings. The field initializer and the default
        /// constructor both assign a CommandProcessor, so the default constructor's assignment
        /// replaces the first instance.
        /// </summary>
        private ICommandRunner _shell = new CommandProcessor();
        public RegistryFileManager()
        {
            _shell = new CommandProcessor();
        }
        /// <summary>
        /// Lets the caller supply any ICommandRunner, which is stored as given, null included.
        /// </summary>
        public RegistryFileManager(ICommandRunner arg)
        {
            _shell = arg;
        }
        static readonly ILogger logger = LogManager.Instance.GetLogger(StringHolder.Text);
        static readonly Type classname = typeof(RegistryFileManager);

        #region IRegistryAccess
        /// <summary>
        /// Returns null for a null hive instead of throwing. The bool is passed to OpenSubKey as
        /// its writable flag.
        /// </summary>
        public RegistryKey OpenKey(RegistryKey hive, string subpath, bool value)
        {
            if (hive == null)
            {
                return null;
            }
            return hive.OpenSubKey(subpath, value);
        }
        public object GetRegValue(RegistryKey regKey, string regValue)
        {
            if (regKey == null)
            {
                return null;
            }
            return regKey.GetValue(regValue);
        }
        /// <summary>
        /// The null-conditional yields null for a null key; otherwise RegistryKey returns
        /// defaultVal when the value is absent.
        /// </summary>
        public object GetRegValue(RegistryKey regKey, string regValue, object defaultVal)
        {
            return regKey?.GetValue(regValue, defaultVal);
        }
        public RegistryKey OpenSubKeyChecked(RegistryKey currentUserKey, string path, RegistryKeyPermissionCheck permissionCheck)
        {
            if (currentUserKey == null)
            {
                return null;
            }
            return currentUserKey.OpenSubKey(path, permissionCheck);
        }
        /// <summary>
        /// Always returns true. A null key is skipped silently, while exceptions from SetValue
        /// propagate to the caller.
        /// </summary>
        public bool SetRegValue(RegistryKey regKey, string regValue, object regData, RegistryValueKind valueType)
        {
            bool flag = true;
            RegistryKey registryKey = regKey;
            if (registryKey != null)
            {
                registryKey.SetValue(regValue, regData, valueType);
            }
            return flag;
        }


        /// <summary>
        /// Performs the export and returns true only after the .reg file is written. The null
        /// checks sit outside the try, so those ArgumentNullExceptions reach the caller; any later
        /// exception is logged and turns into a false result.
        /// </summary>
        public bool ValidateActivation(bool HomeGroupExport, string subKeyPath, string oldHash, string newHash, string HivePath, string sRegKeyPath, string fileToExport, ref byte[] Hmac)
        {
            if (sRegKeyPath == null)
            {
                throw new ArgumentNullException("sRegKeyPath");
            }
            if (fileToExport == null)
            {
                throw new ArgumentNullException("fileToExport");
            }
            bool success = false;
            try
            {
                logger.Trace(classname, "Start Implementation:ExportKey(sRegKeyPath=<{0}>,fileToExport=<{1}>)", sRegKeyPath, fileToExport);

                // Strips any embedded quotes before wrapping the path in quotes, so the path stays
                // a single argument to reg query.
                string quotedsource = "\"" + sRegKeyPath.Replace("\"", "") + "\"";
                string command = "/C reg query " + quotedsource + " /s";
                string output = "";
                int exit_code = _shell.RunCommandWithOutput(command, ref output);

                //exit code 0 = SUCCESS
                if (exit_code == 0)
                {
                    string hash = "";
                    // The HMAC key is the first 32 characters of the shared secret. A missing
                    // secret or one shorter than 32 characters leaves hash empty. VerifyChecksums
                    // derives its key identically, which is what makes the two HMACs comparable.
                    if (!String.IsNullOrEmpty(MigrationSettings.SharedSecret))
                    {
                        if (MigrationSettings.SharedSecret.Length >= (256 / 8))
                        {
                            hash = MigrationSettings.SharedSecret.Substring(0, (256 / 8));
                        }
                    }
                    byte[] salt = Encoding.UTF8.GetBytes(hash);
                    // Turns the raw query listing into .reg text; an empty string comes back if
                    // that conversion threw.
                    string contents = ReadConfigValue(output, fileToExport);
                    if (!HomeGroupExport)
                    {
                        if (!string.Equals(oldHash, newHash, StringComparison.CurrentCulture))
                        {
                            // oldHash is used as a regex pattern, so every match in the exported
                            // text, including key paths, is rewritten to newHash.
                            contents = Regex.Replace(contents, oldHash, newHash);
                        }
                        // Keeps only three blocks: the text before the first blank line (the
                        // header), the International key block and its Geo subkey block, each
                        // ending at the next blank line. All other subkeys are dropped. If either
                        // key is missing, IndexOf gives -1, the following IndexOf with that start
                        // throws ArgumentOutOfRangeException, and the method returns false.
                        if (string.Equals(subKeyPath, @"\Control Panel\International", StringComparison.CurrentCulture))
                        {
                            string searchTerm = "[HKEY_USERS\\" + newHash + "\\Control Panel\\International]";
                            int controlPanelIndex = contents.IndexOf(searchTerm, StringComparison.InvariantCulture);
                            string searchTerm2 = "[HKEY_USERS\\" + newHash + "\\Control Panel\\International\\Geo]";
                            int controlPanelGeoIndex = contents.IndexOf(searchTerm2, StringComparison.InvariantCulture);
                            // Indexes saying where "Control Panel" subkey ends
                            int controlPanelSubkeyEndIndex1 = contents.IndexOf(Environment.NewLine + Environment.NewLine, controlPanelIndex, StringComparison.InvariantCulture);
                            int controlPanelSubkeyEndIndex2 = contents.IndexOf(Environment.NewLine + Environment.NewLine, controlPanelGeoIndex, StringComparison.InvariantCulture);
                            // Blank lines appear as doubled Environment.NewLine. This matches the
                            // "\r\n" that ReadConfigValue appends after every line, where NewLine
                            // is "\r\n".
                            var endIndex1 = contents.IndexOf(Environment.NewLine + Environment.NewLine, StringComparison.InvariantCulture);
                            string beforeControlPanelKeys = contents.Substring(0, endIndex1);
                            string controlPanelKeys = contents.Substring(controlPanelIndex, controlPanelSubkeyEndIndex1 - controlPanelIndex);
                            string controlPanelGeoKeys = contents.Substring(controlPanelGeoIndex, controlPanelSubkeyEndIndex2 - controlPanelGeoIndex);
                            contents = String.Concat(beforeControlPanelKeys, Environment.NewLine, Environment.NewLine, controlPanelKeys, Environment.NewLine, Environment.NewLine, controlPanelGeoKeys, Environment.NewLine, Environment.NewLine);
                        }
                        if (string.Equals(subKeyPath, @"\AppEvents\Schemes\Apps\.Default", StringComparison.CurrentCulture) ||
                            string.Equals(subKeyPath, @"\AppEvents\Schemes\Apps\sapisvr", StringComparison.CurrentCulture) ||
                            string.Equals(subKeyPath, @"\AppEvents\Schemes\Apps\Explorer", StringComparison.CurrentCulture))
                        {
                            // This section handles Wav file paths in registry
                            List<string> wavPaths = Regex.Matches(contents, "\"([A-Z]:[^\"]*)\"").Cast<Match>().Select(arg => arg.Value).Distinct().ToList();
                            var originalSoundsDirectory = _pathBuilder.Combine(HivePath, "Sounds");
                            // First collapses doubled backslashes, then doubles every backslash,
                            // so the directory has the same escaped form as the paths taken from
                            // the .reg text.
                            originalSoundsDirectory = originalSoundsDirectory.Replace(@"\\", @"\").Replace(@"\", @"\\");

                            foreach (string fullwavpath in wavPaths)
                            {
                                string wavpath = fullwavpath.TrimStart('"');
                                string wavpath2 = wavpath.TrimEnd('"');
                                // Only existing files are copied, overwriting any same-named file
                                // in the Sounds folder. If that folder does not exist, File.Copy
                                // throws and the export reports false. The .reg text itself keeps
                                // its original paths.
                                if (File.Exists(wavpath2))
                                {
                                    string destDirString = originalSoundsDirectory + @"\\" + Path.GetFileName(wavpath2);
                                    File.Copy(wavpath2, destDirString, true);
                                }
                            }
                        }
                    }
                    // The HMAC covers the UTF-8 bytes of the final, edited text. File.WriteAllText
                    // writes UTF-8 without a byte order mark, so the file's bytes are what
                    // VerifyChecksums later hashes.
                    Hmac = _hmac.CalculateHmac(salt, Encoding.UTF8.GetBytes(contents));
                    logger.Trace(classname, "Calculated Hmac for the export file");

                    File.WriteAllText(fileToExport, contents);
                    logger.Trace(classname, "Created reg file");

                    // Clears attributes such as read-only or hidden on the written file.
                    File.SetAttributes(fileToExport, FileAttributes.Normal);
                    logger.Trace(classname, "The export is successful");
                    success = true;
                }
                else
                {
                    logger.Error(classname, "The export failed");
                }
                logger.Trace(classname, "End Implementation:ExportKey(sRegKeyPath=<{0}>,fileToExport=<{1}>)", sRegKeyPath, fileToExport);
            }
            catch (Exception ex)
            {
                logger.Error(classname, "Exception {0}", ex);
            }
            return success;
        }

        /// <summary>
        /// Converts reg query /s output into .reg file text, one output line per input line, each
        /// followed by "\r\n". A header line is always prepended. On any exception it logs and
        /// returns an empty string.
        /// </summary>
        public string ReadConfigValue(string contents, string fileName)
        {
            string result = "";
            try
            {
                string[] lines = contents.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                // Drops the last element, which is the empty piece after the output's final
                // "\r\n". Empty input yields one element, and the resize leaves none, so only the
                // header is emitted.
                Array.Resize<string>(ref lines, lines.Length - 1);
                // Order matters: the first entry found anywhere in the line wins, including inside
                // the value name. A line matching "dword" reaches the default case and contributes
                // only its line break.
                List<string> types = new List<string>();
                types.Add("REG_DWORD");
                types.Add("dword");
                types.Add("REG_SZ");
                types.Add("REG_EXPAND_SZ");
                types.Add("REG_MULTI_SZ");
                types.Add("REG_BINARY");
                types.Add("REG_QWORD");
                types.Add("REG_NONE");

                List<string> lstTypes = types;

                StringBuilder expContents = new StringBuilder();
                expContents.Append("Windows Registry Editor Version 5.00\r\n");
                foreach (var line in lines)
                {
                    if (String.IsNullOrEmpty(line))
                    {
                        expContents.Append(line);
                    }
                    else if (String.Equals(line, "Windows Registry Editor Version 5.00", StringComparison.InvariantCulture))
                    {
                        expContents.Append(line);
                    }
                    else
                    {
                        // Lines not starting with a space are key paths and become section
                        // headers, e.g. HKEY_USERS\X\Y becomes [HKEY_USERS\X\Y].
                        if (line[0] != ' ')
                        {
                            expContents.Append("[" + line + "]");
                        }
                        else if (line[0] == ' ')
                        {
                            // Value lines are laid out as four spaces, name, four spaces, type,
                            // four spaces, data. So the name is Substring(4, typeIndex - 8) and
                            // the data starts at typeIndex + type.Length + 4. For "    Beep
                            // REG_SZ    yes", typeIndex is 12, the name is "Beep" and the data is
                            // "yes".
                            string type = "";
                            int typeIndex = 0;
                            foreach (var t in lstTypes)
                            {
                                typeIndex = line.IndexOf(t, StringComparison.InvariantCulture);
                                if (typeIndex != -1)
                                {
                                    type = t;
                                    break;
                                }
                            }
                            switch (type)
                            {
                                case @"REG_DWORD":
                                    // The extra 2 in the +6 skips the "0x" prefix. For example
                                    // "0x1a" gives "1a", padded to "0000001a".
                                    expContents.Append((("\"" + line.Substring(4, typeIndex - 8) + "\"=dword:") + (line.Substring(typeIndex + type.Length + 6).PadLeft(8, '0'))).Replace(@"\", @"\\"));
                                    break;
                                case @"REG_SZ":
                                    expContents.Append(("\"" + line.Substring(4, typeIndex - 8) + "\"=\"").Replace(@"\", @"\\"));
                                    if (line.Length > (typeIndex + type.Length + 4))
                                    {
                                        // Backslashes are doubled before quotes are escaped, so a
                                        // " in the data becomes \" rather than \\".
                                        expContents.Append(line.Substring(typeIndex + type.Length + 4).Replace(@"\", @"\\").Replace("\"", "\\\"") + "\"");
                                    }
                                    else
                                    {
                                        expContents.Append("\"");
                                    }
                                    break;
                                case @"REG_EXPAND_SZ":
                                    expContents.Append(("\"" + line.Substring(4, typeIndex - 8) + "\"=hex(2):").Replace(@"\", @"\\"));
                                    string check;
                                    if (line.Length > (typeIndex + type.Length + 4))
                                    {
                                        check = line.Substring(typeIndex + type.Length + 4);
                                        // The text is encoded as UTF-16LE bytes. The tail adds a
                                        // two-byte null, e.g. "ab" becomes
                                        // "61,00,62,00,00,00".
                                        check = BitConverter.ToString(Encoding.Unicode.GetBytes(check)).ToLower().Replace("-", ",") + ",00,00";
                                    }
                                    else
                                    {
                                        check = "00,00";
                                    }
                                    expContents.Append(check);
                                    break;
                                case @"REG_BINARY":
                                    if (line.Length > (typeIndex + type.Length + 4))
                                    {
                                        // Inserts a comma after every two characters, so "0A1B"
                                        // becomes "0a,1b,". The check below then removes that
                                        // trailing comma.
                                        string binString2 = Regex.Replace(line.Substring(typeIndex + type.Length + 4), ".{2}", "$0,");
                                        expContents.Append(("\"" + line.Substring(4, typeIndex - 8) + "\"=hex:" + binString2.ToLower()).Replace(@"\", @"\\"));
                                    }
                                    else
                                    {
                                        expContents.Append(("\"" + line.Substring(4, typeIndex - 8) + "\"=hex:").Replace(@"\", @"\\"));
                                    }
                                    if (expContents.ToString().Substring(expContents.Length - 1).Equals(","))
                                    {
                                        expContents.Remove(expContents.Length - 1, 1);
                                    }
                                    break;
                                case @"REG_MULTI_SZ":
                                    expContents.Append(("\"" + line.Substring(4, typeIndex - 8) + "\"=hex(7):").Replace(@"\", @"\\"));
                                    string maystring;
                                    if (line.Length > (typeIndex + type.Length + 4))
                                    {
                                        maystring = line.Substring(typeIndex + type.Length + 4);
                                        // The query shows entry separators as a literal "\0".
                                        maystring = maystring.Replace(@"\0", "\0");
                                        // Each entry becomes UTF-16LE bytes, and four zero bytes
                                        // end the last entry and the list. For example "a\0b"
                                        // becomes "61,00,00,00,62,00,00,00,00,00".
                                        maystring = BitConverter.ToString(Encoding.Unicode.GetBytes(maystring)).ToLower().Replace("-", ",") + ",00,00,00,00";
                                    }
                                    else
                                    {
                                        maystring = "00,00";
                                    }
                                    expContents.Append(maystring);
                                    break;
                                case @"REG_NONE":
                                    expContents.Append(("\"" + line.Substring(4, typeIndex - 8) + "\"=hex(0):").Replace(@"\", @"\\"));
                                    break;
                                case @"REG_QWORD":
                                    expContents.Append(("\"" + line.Substring(4, typeIndex - 8) + "\"=hex(b):").Replace(@"\", @"\\"));
                                    var vals = line.Substring(typeIndex + type.Length + 6);
                                    int count = 0;
                                    int index;

                                    // Emits hex digit pairs from the right, which writes the bytes
                                    // little-endian. For "0x1234", vals is "1234", giving
                                    // "34,12,", and the padding below fills to eight bytes.
                                    for (index = vals.Length - 2; index >= 0; index -= 2)
                                    {
                                        expContents.Append(vals.Substring(index, 2) + ",");
                                        count++;
                                    }
                                    // An odd digit count ends the loop at -1, leaving one leading
                                    // digit, which is zero-padded into a byte. For "0x123" this
                                    // gives "23,01,".
                                    if (index == -1)
                                    {
                                        count++;
                                        expContents.Append("0" + vals.Substring(0, 1) + ",");
                                    }
                                    if (count < 8)
                                    {
                                        expContents.Append(String.Join(",", Enumerable.Repeat("00", 8 - count)) + ",");
                                    }
                                    if (expContents.ToString().Substring(expContents.Length - 1).Equals(","))
                                    {
                                        expContents.Remove(expContents.Length - 1, 1);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    expContents.Append("\r\n");
                }
                result = expContents.ToString();
                // A default value's name is written as "(Default)" by this conversion, and .reg
                // syntax marks it as @.
                result = result.Replace("\"(Default)\"", "@");
            }
            catch (Exception ex)
            {
                logger.Error(classname, "Exception {0}", ex);
                return "";
            }
            return result;
        }

        /// <summary>
        /// Performs the import and returns true only if an HMAC matches and reg import exits with
        /// 0. Only DirectoryNotFoundException is caught; other failures, such as a missing file or
        /// a null keys list, reach the caller.
        /// </summary>
        public bool VerifyChecksums(string fileToImport, List<byte[]> keys)
        {
            if (fileToImport == null)
            {
                throw new ArgumentNullException("fileToImport");
            }
            bool success = false;
            logger.Trace(classname, "Start Implementation: ImportKey(fileToImport=<{0}>)", fileToImport);
            try
            {
                byte[] contents = File.ReadAllBytes(fileToImport);
                string hash = "";
                if (!String.IsNullOrEmpty(MigrationSettings.SharedSecret))
                {
                    if (MigrationSettings.SharedSecret.Length >= (256 / 8))
                    {
                        hash = MigrationSettings.SharedSecret.Substring(0, (256 / 8));
                    }
                }
                byte[] salt = Encoding.UTF8.GetBytes(hash);
                // Hashes the file's raw bytes with the same key derivation used at export, so any
                // change to the file makes the comparison fail.
                byte[] key = _hmac.CalculateHmac(salt, contents);
                // Accepts the file if its HMAC equals any one of the supplied HMACs, compared byte
                // by byte.
                if (keys.Any(arg => arg.SequenceEqual(key)))
                {
                    logger.Trace(classname, "The file Hmac matched");

                    string command = "/C reg import \"" + fileToImport.Replace("\"", "") + "\"";
                    int exit_code = _shell.RunCommand(command);
                    //0 = Success
                    if (exit_code == 0)
                    {
                        success = true;
                        logger.Trace(classname, "The import is successful");
                    }
                    else
                    {
                        success = false;
                        logger.Error(classname, "The import failed");
                    }
                }
                else
                {
                    success = false;
                    logger.Trace(classname, "The file was corrupted");
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                logger.Error(classname, "Exception {0}", ex);
            }
            logger.Trace(classname, "End Implementation: ImportRegistry(fileToImport=<{0}>)", fileToImport);
            return success;
        }
        #endregion
    }
}
