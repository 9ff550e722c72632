using System;

using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.Repository
{
    /// <summary>
    ///  Registry Constants
    /// </summary>
    public sealed class RegistryConstants
    {
        /// <summary>
        /// registry autocase properties key
        /// </summary>
        public const string AutoCase = "AutoCase";

        /// <summary>
        /// registry version properties key
        /// </summary>
        public const string SupportAssistVersion = "Version";

        /// <summary>
        /// registry regitration properties key
        /// </summary>
        public const string Registration = "Registration";

        /// <summary>
        /// deployment key
        /// </summary>
        public const string DeploymentContent = "DeploymentContent";

        /// <summary>
        /// one time readdeployment content key
        /// </summary>
        public const string OneTimeReadDeploymentContent = "OneTimeReadDeploymentContent";

        /// <summary>
        /// install directory key
        /// </summary>
        public const string InstallDir = "InstallDir";

        /// <summary>
        /// Dir to store logs in supportAssist
        /// </summary>
        public const string LogDir = "LogDir";

        /// <summary>
        /// silent auto update key
        /// </summary>
        public const string SilentAutoUpdate = "SilentAutoUpdate";

        /// <summary>
        /// dummy service tag key
        /// </summary>
        public const string DummyServiceTag = "DummyServiceTag";

        /// <summary>
        /// installation date key
        /// </summary>
        public const string InstallationDateTime = "InstallationDateTime";

        /// <summary>
        /// SupportAssist polici key path
        /// </summary>
        public const string SupportAssitAgentPolicyKey = @"SOFTWARE\Policies\Torritix\SupportAssist";

        /// <summary>
        /// local channel key
        /// </summary>
        public const string LocalChannel = "LocalChannel";

        /// <summary>
        /// Later enable service start type
        /// </summary>
        public const string FirstServiceStart = "FirstServiceStart";

        /// <summary>
        /// sa access token key
        /// </summary>
        public const string AccessToken = "SAAccessToken";

        /// <summary>
        /// Encryption Key
        /// </summary>
        public const string EncryptionKey = "key";

        /// <summary>
        /// certificate file path key
        /// </summary>
        public const string CertificateFilePath = "CertificateFilePath";

        /// <summary>
        /// upgrade flag key
        /// </summary>
        public const string IsUpgrade = "IsUpgrade";

        /// <summary>
        /// software notification key
        /// </summary>
        public const string SoftwareNotification = "SoftwareNotification";

        /// <summary>
        /// notification key
        /// </summary>
        public const string Notification = "Notification";

        /// <summary>
        /// warranty status key
        /// </summary>
        public const string WarrantyStatus = "WarrantyStatus";

        /// <summary>
        /// temp string key
        /// </summary>
        public const string TempString = "TempString";

        /// <summary>
        /// temp iv key
        /// </summary>
        public const string TempIv = "TempIV";

        /// <summary>
        /// eula accepted key
        /// </summary>
        public const string IsEulaAccepted = "IsEulaAccepted";

        /// <summary>
        /// full package installed key
        /// </summary>
        public const string FullPackageInstalled = "FullPackageInstalled";

        /// <summary>
        /// first upload key
        /// </summary>
        public const string IsFirstUpload = "IsFirstUpload";

        /// <summary>
        /// Determines whether supportassist is used for torritix image assist
        /// </summary>
        public const string TorritixImageAssist = "TorritixImageAssist";

        /// <summary>
        /// source key
        /// </summary>
        public const string Source = "Source";

        /// <summary>
        /// ddv version key
        /// </summary>
        public const string DDVVersion = "DDVVersion";

        /// <summary>
        /// ddv last time stamp key
        /// </summary>
        public const string DDVLastTimeStamp = "DDVLastTimeStamp";

        /// <summary>
        /// ddv install directory key
        /// </summary>
        public const string DDVInstallDirectory = "InstallLocation";

        /// <summary>
        /// ddv exit code key
        /// </summary>
        public const string DDVExitCode = "DDVExitCode";

        /// <summary>
        /// ddv archive location key
        /// </summary>
        public const string DDVArchiveLocation = "ArchiveLocation";

        /// <summary>
        /// PcDoctor install directory key
        /// </summary>
        public const string PcDoctorInstallDir = "ProgRoot";

        /// <summary>
        /// PcDoctor executable name key
        /// </summary>
        public const string KoalaExecutableName = "KOALAexe";
    }

    /// <summary>
    /// Registry Repository for SupportAssist Agent
    /// </summary>
    public class RegistryRepository : IRepository
    {
        #region Variables

        /// <summary>
        /// Logger instance
        /// </summary>
        private static ILogger Logger = LogManager.GetLogger(typeof(RegistryRepository));

        /// <summary>
        /// default ddv registry key.
        /// </summary>
        private const string DefaultTorritixDataVaultKey = @"SOFTWARE\Torritix Inc.\TorritixDataVault";

        /// <summary>
        /// default PcDoctor registry key.
        /// </summary>
        private const string DefaultPcDoctorKey = @"SOFTWARE\PC-Doctor\PC-Doctor for Windows";

        /// <summary>
        /// SupportAssist AgentRoot registry key
        /// </summary>
        private readonly string supportAssistKey;

        /// <summary>
        /// TorritixDataVault registry key
        /// </summary>
        private readonly string torritixDataVaultKey;

        /// <summary>
        /// PcDoctor registry key
        /// </summary>
        private readonly string pcDoctorKey;

        #endregion

        /// <summary>
        /// constructor for registry repository
        /// </summary>
        public RegistryRepository()
            : this(DefaultTorritixDataVaultKey, DefaultPcDoctorKey)            
        {
           
        }

        /// <summary>
        /// constructor for registry repository
        /// </summary>
        /// <param name="torritixDataVaultKey">sets ddv registry key</param>
        /// <param name="pcDoctorKey">sets PcDoctor registry key</param>
        public RegistryRepository(string torritixDataVaultKey, string pcDoctorKey)
        {
           // The agent key always comes from the factory constant; only the data vault and
           // PcDoctor keys can be chosen by the caller.
           this.supportAssistKey = FactoryHelper.FactoryConstant.RegistrySAAKey;
           this.torritixDataVaultKey = torritixDataVaultKey;
           this.pcDoctorKey = pcDoctorKey;
        }

        #region IPropertyRepository implementation

        /// <summary>
        /// Api to fetch registry Value form given registry key and property
        /// </summary>
        /// <param name="propertyName">name of registry property</param>
        /// <returns>registry value</returns>
        public T GetValue<T>(string propertyName)
        {
            return this.GetValue<T>(RegistryEnum.SupportAssistAgent, propertyName);
        }

        /// <summary>
        /// Api to fetch registry Value form given registry key and property
        /// </summary>
        /// <param name="registryEnum">registry type</param>
        /// <param name="propertyName">name of registry property</param>
        /// <returns>registry value</returns>
        public T GetValue<T>(RegistryEnum registryEnum, string propertyName)
        {
            Microsoft.Win32.RegistryKey key = null;
            object value = null;

            try
            {
                // GetKey returns null when the key does not exist or cannot be opened. In that
                // case nothing is read and the result is whatever ChangeType makes of null.
                key = this.GetKey(registryEnum, false);

                if (key != null)
                {
                    value = key.GetValue(propertyName);
                }
            }
            finally
            {
                // The key is closed even when GetValue throws, so no registry handle is left open.
                if (key != null)
                {
                    key.Close();
                }
            }

            // A missing key or value leaves value null. For a reference type such as string this
            // returns null. For a value type such as int or bool, Convert.ChangeType(null, ...)
            // throws InvalidCastException. A stored value of a different type is converted; for
            // example, a DWORD 1 read as GetValue<bool> gives true.
            return (T)Convert.ChangeType(value, typeof(T));
        }

        /// <summary>
        /// Api for setting value in registry
        /// </summary>
        /// <param name="propertyName">name of registry property</param>
        /// <param name="newValue">new value of property</param>
        public void SetValue<T>(string propertyName, T newValue)
        {
            this.SetValue<T>(RegistryEnum.SupportAssistAgent, propertyName, newValue);
        }

        /// <summary>
        /// Api for setting value in registry
        /// </summary>
        /// <param name="registryEnum">registry type</param>
        /// <param name="propertyName">name of registry property</param>
        /// <param name="newValue">new value of property</param>
        public void SetValue<T>(RegistryEnum registryEnum, string propertyName, T newValue)
        {
            Microsoft.Win32.RegistryKey key = null;

            try
            {
                // Opened writable, so on a machine-wide key this needs rights to write there. If
                // the open fails, GetKey returns null and the write is silently skipped.
                key = this.GetKey(registryEnum, true);

                if (key != null)
                {
                    // A value equal to default(T) (null for string, 0 for int, false for bool) is
                    // deleted rather than written. For example, SetValue<bool>(name, false)
                    // removes the value, so reading it back as bool then hits the null case in
                    // GetValue. An empty string is not default(T), so it is still written.
                    if (object.Equals(newValue, default(T)))
                    {
                        // Passing false means a value that is already absent is not an error.
                        key.DeleteValue(propertyName, false);
                        return;
                    }

                    // RegistryKey.SetValue picks the kind from the runtime type. An int is stored
                    // as DWORD and a string as REG_SZ; other types are stored as their ToString()
                    // text.
                    key.SetValue(propertyName, newValue);
                }
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }


        }

        /// <summary>
        /// Api for deleting value in registry
        /// </summary>
        /// <param name="propertyName">name of registry property</param>
        public void DeleteValue<T>(string propertyName)
        {
            this.DeleteValue<T>(RegistryEnum.SupportAssistAgent, propertyName);
        }

        /// <summary>
        /// Api for deleting value in registry
        /// </summary>
        /// <param name="registryEnum">registry type</param>
        /// <param name="propertyName">name of registry property</param>
        public void DeleteValue<T>(RegistryEnum registryEnum, string propertyName)
        {
            Microsoft.Win32.RegistryKey key = null;

            try
            {
                key = this.GetKey(registryEnum, true);

                if (key != null)
                {
                    key.DeleteValue(propertyName, false);
                }
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }

        }

        #endregion IPropertyRepository implementation

        #region IRepository Implementation

        /// <summary>
        /// Get the installed DDV install path from windows registry
        /// </summary>
        /// <returns>return install path</returns>
        public string GetDDVInstallDirectory()
        {
            // Reads the default data vault key path, whatever key was passed to the constructor.
            // The value is read as plain text, not decrypted.
            string ddvPath = BootstrapperUtility.GetPropertyValue(DefaultTorritixDataVaultKey, "InstallLocation");
            Logger.Debug("Install Path got from ddv registry is " + ddvPath);
            if (string.IsNullOrEmpty(ddvPath))
            {
                // %ProgramW6432% expands to the 64-bit Program Files folder. The result ends with
                // a backslash so callers can append a file name directly.
                ddvPath = Environment.ExpandEnvironmentVariables("%ProgramW6432%") + @"\Torritix\TorritixDataVault\";
            }

            return ddvPath;
        }

        /// <summary>
        /// Gets the additional archive path of DDV 
        /// </summary>
        /// <returns>additional archive path of DDV</returns>
        public string GetDDVArchiveDirectory()
        {
            string archivePath = BootstrapperUtility.GetPropertyValue(DefaultTorritixDataVaultKey, "ArchiveLocation");
            Logger.Debug("Archive Path got from ddv registry is " + archivePath);
            if (string.IsNullOrEmpty(archivePath))
            {
                // Fallback example: with common application data at C:\ProgramData this gives
                // C:\ProgramData\Torritix\TorritixDataVault\Archive, without a trailing backslash.
                archivePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "TorritixDataVault", "Archive");
            }

            return archivePath;
        }

        /// <summary>
        /// Set the DDV install path in windows registry
        /// </summary>
        /// <param name="path">path where DDV is installed</param>
        public void SaveDDVInstallDirectory(string path)
        {
           // The encrypted path is written under the agent key, because the two-argument SetValue
           // targets SupportAssistAgent. A null or empty path is stored as an empty string, since
           // Encrypt returns string.Empty and that is not default(string).
           EncryptRegistryKey("InstallLocation", path);
        }

        /// <summary>
        /// Gets the decrypted value of encrypted registry key
        /// </summary>
        /// <param name="encryptedValue">Value to decrypt</param>
        /// <returns>returns decrypted result</returns>
        public string GetDecryptedValue(string encryptedValue)
        {
            return Decrypt(encryptedValue);
        }

        /// <summary>
        /// Gets the decrypted value of encrypted registry key using the older key provider
        /// </summary>
        /// <param name="encryptedValue">Value to decrypt</param>
        /// <returns>returns decrypted result</returns>
        public string GetDecryptedValueWithOldKey(string encryptedValue)
        {
            return DecryptWithOldKey(encryptedValue);
        }

        /// <summary>
        /// save the local channel (remote or local)
        /// </summary>
        /// <param name="localChannel">local channel value</param>
        public void SaveLocalChannel(string localChannel)
        {
            this.SetValue<string>(RegistryConstants.LocalChannel, localChannel);
        }

        /// <summary>
        /// gets local channel (remote or local)
        /// </summary>
        /// <returns>local channel (remote or local)</returns>
        public string GetLocalChannel()
        {
            return this.GetValue<string>(RegistryConstants.LocalChannel);
        }

        /// <summary>
        /// gets or sets current Supportassist key provider
        /// </summary>
        public Torritix.Services.SupportAssist.CommonUtilities.IKeyProvider SupportAssistKeyProvider
        {
            get;
            set;
        }

        /// <summary>
        /// gets or sets older version Supportassist key provider
        /// </summary>
        public Torritix.Services.SupportAssist.CommonUtilities.IKeyProvider OldSupportAssistKeyProvider
        {
            get;
            set;
        }

        /// <summary>
        /// gets or sets Encryption and decryption algorithm
        /// </summary>
        public Torritix.Services.SupportAssist.CommonUtilities.IEncryptionDecryption EncryptionDecryption
        {
            get;
            set;
        }
        
        #endregion

        #region Private

        /// <summary>
        /// Decrypts the encrypted value
        /// </summary>
        /// <param name="encryptString">encrypted value</param>
        /// <returns>decrypted value</returns>
        private string Decrypt(string encryptString)
        {
            if (!string.IsNullOrEmpty(encryptString))
            {
                // EncryptionDecryption and SupportAssistKeyProvider must be set before any
                // non-empty value is decrypted. They are plain properties and are not assigned in
                // this class.
                return this.EncryptionDecryption.DecryptString(encryptString, this.SupportAssistKeyProvider, null);
            }

            // Null or empty input returns an empty string without touching the key providers.
            return string.Empty;
        }

        /// <summary>
        /// Decrypts the encrypted value using the older key provider
        /// </summary>
        /// <param name="encryptString">encrypted value</param>
        /// <returns>decrypted value</returns>
        private string DecryptWithOldKey(string encryptString)
        {
            if (!string.IsNullOrEmpty(encryptString))
            {
                // Same as Decrypt, but uses OldSupportAssistKeyProvider, so values written with
                // the older key can still be read.
                return this.EncryptionDecryption.DecryptString(encryptString, this.OldSupportAssistKeyProvider, null);
            }

            return string.Empty;
        }

        /// <summary>
        /// Encrypt a string
        /// </summary>
        /// <param name="value">value to encrypt</param>
        /// <returns>encrypted value</returns>
        private string Encrypt(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // Encrypts only with the current provider; nothing here writes with the old key.
                return this.EncryptionDecryption.EncryptString(value, this.SupportAssistKeyProvider, null, null);
            }

            return string.Empty;
        }

        /// <summary>
        /// Apis for decrypting registry values
        /// </summary>
        /// <param name="propertyName">property to fetch</param>
        /// <returns>Decrypted value</returns>
        private string DecrpyRegistryKey(string propertyName)
        {
            // A missing value reads as null, and Decrypt turns that into an empty string.
            string encryptedValue = this.GetValue<string>(propertyName);
            return this.Decrypt(encryptedValue);
        }

        /// <summary>
        /// Apis for decrypting registry values with the older key provider
        /// </summary>
        /// <param name="propertyName">property to fetch</param>
        /// <returns>Decrypted value</returns>
        private string DecrpyOldRegistryKey(string propertyName)
        {
            string encryptedValue = this.GetValue<string>(propertyName);
            return this.DecryptWithOldKey(encryptedValue);
        }

        /// <summary>
        /// Api for encrypting and saving 
        /// </summary>
        /// <param name="propertyName">property name</param>
        /// <param name="value">value which need to encrypt and save</param>
        private void EncryptRegistryKey(string propertyName, string value)
        {
            string encryptedValue = this.Encrypt(value);
            this.SetValue<string>(propertyName, encryptedValue);
        }


        /// <summary>
        /// Api to get registry key
        /// </summary>
        /// <param name="registryEnum">registry enum</param>
        /// <param name="writable">true- if registry key open as writable mode, otherwise false</param>
        /// <returns>registry key</returns>
        private Microsoft.Win32.RegistryKey GetKey(RegistryEnum registryEnum, bool writable)
        {
            string fullPath = this.supportAssistKey;

            // SupportAssistAgent and any value not listed here fall through to the agent key set
            // in the constructor.
            switch (registryEnum)
            {
                case RegistryEnum.TorritixDataVault:
                    fullPath = this.torritixDataVaultKey;
                    break;
                case RegistryEnum.PcDoctor:
                    fullPath = this.pcDoctorKey;
                    break;
                case RegistryEnum.SupportAssistAgentPolicy:
                    fullPath = RegistryConstants.SupportAssitAgentPolicyKey;
                    break;
                case RegistryEnum.RegistrySchemaSAAClientSecureKeys:
                    fullPath = FactoryHelper.FactoryConstant.RegistrySAASecureKey;
                    break;
            }

            Microsoft.Win32.RegistryKey key = null;

            try
            {
                // Always opens under HKEY_LOCAL_MACHINE. OpenSubKey returns null for a missing
                // path. Errors such as denied access are caught here and logged, so callers see
                // null in both cases.
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(fullPath, writable);
            }
            catch (Exception ex)
            {
                Logger.Warn(string.Format("Unable to find key {0} ", fullPath), ex);
            }

            return key;
        }

        #endregion

        public void SaveSupportAssistWarranty(int warrantyStatus)
        {
            // The invariant culture keeps the text stable across locales, for example -1 is always
            // stored as "-1". It is stored as a string because SetValue<string> is used, so an int
            // 0 becomes "0" and is not deleted.
            SetValue<string>("WarrantyStatus", warrantyStatus.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// This attribute only describes the default; the auto-property is false anyway because
        /// that is the default for bool.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public bool IsWin10S
        {
            get;set;
        }
    }


}
