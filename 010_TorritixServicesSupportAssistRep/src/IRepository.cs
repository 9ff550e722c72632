using Torritix.Services.SupportAssist.CommonUtilities;

namespace Torritix.Services.SupportAssist.Repository
{
    /// <summary>
    /// registry enum
    /// </summary>
    public enum RegistryEnum
    {
        /// <summary>
        /// torritix data vault registry key
        /// </summary>
        TorritixDataVault,

        /// <summary>
        /// PC doctor registry key
        /// </summary>
        PcDoctor,

        /// <summary>
        /// TorritixSupportAssist Agent Regitry key
        /// </summary>
        SupportAssistAgent,

        /// <summary>
        /// SupportAssist agent auto update reg key
        /// </summary>
        SupportAssistAgentPolicy,

        /// <summary>
        /// SupportAssist agent secure (profile) key
        /// </summary>
        RegistrySchemaSAAClientSecureKeys,
    }

    /// <summary>
    /// This interface is the description of all logic related to property repository.
    /// </summary>
    public interface IRepository
    {
        /// <summary>
        /// Api to fetch registry Value form given registry key and property
        /// SupportAssist Agent registry will be considered, if no registry enum is passed
        /// </summary>
        /// <param name="propertyName">name of registry property</param>
        /// <returns>registry value</returns>
        T GetValue<T>(string propertyName);

        /// <summary>
        /// Api for setting value in registry
        /// SupportAssist Agent registry will be considered, if no registry enum is passed
        /// </summary>
        /// <param name="propertyName">name of registry property</param>
        /// <param name="newValue">new value of property</param>
        void SetValue<T>(string propertyName, T newValue);

        /// <summary>
        /// Api for deleting value in registry
        /// SupportAssist Agent registry will be considered, if no registry enum is passed
        /// </summary>
        /// <param name="propertyName">name of registry property</param>
        void DeleteValue<T>(string propertyName);

        /// <summary>
        /// Api to fetch registry Value form given registry key and property
        /// </summary>
        /// <param name="registryEnum">registry type</param>
        /// <param name="propertyName">name of registry property</param>
        /// <returns>registry value</returns>
        T GetValue<T>(RegistryEnum registryEnum, string propertyName);

        /// <summary>
        /// Api for setting value in registry
        /// </summary>
        /// <param name="registryEnum">registry type</param>
        /// <param name="propertyName">name of registry property</param>
        /// <param name="newValue">new value of property</param>
        void SetValue<T>(RegistryEnum registryEnum, string propertyName, T newValue);

        /// <summary>
        /// Api for deleting value in registry
        /// </summary>
        /// <param name="registryEnum">registry type</param>
        /// <param name="propertyName">name of registry property</param>
        void DeleteValue<T>(RegistryEnum registryEnum, string propertyName);

        /// <summary>
        /// Get the installed DDV install path from windows registry
        /// </summary>
        /// <returns>return install path</returns>
        string GetDDVInstallDirectory();

        /// <summary>
        /// Gets the additional archive path of DDV 
        /// </summary>
        /// <returns>additional archive path of DDV</returns>
        string GetDDVArchiveDirectory();

        /// <summary>
        /// Set the DDV install path in windows registry
        /// </summary>
        /// <param name="path">path where DDV is installed</param>
        void SaveDDVInstallDirectory(string path);

        /// <summary>
        /// Gets the decrypted value of encrypted registry key
        /// </summary>
        /// <param name="encryptedValue">Value to decrypt</param>
        /// <returns>returns decrypted result</returns>
        string GetDecryptedValue(string encryptedValue);

        /// <summary>
        /// save the local channel (remote or local)
        /// </summary>
        /// <param name="localChannel">local channel value</param>
        void SaveLocalChannel(string localChannel);

        /// <summary>
        /// gets local channel (remote or local)
        /// </summary>
        /// <returns>local channel (remote or local)</returns>
        string GetLocalChannel();

        /// <summary>
        /// gets or sets current Supportassist key provider
        /// This property can be used for decryption of windows protected key
        /// </summary>
        Torritix.Services.SupportAssist.CommonUtilities.IKeyProvider SupportAssistKeyProvider { get; set; }

        /// <summary>
        /// gets or sets older version Supportassist key provider
        /// This property can be used for decryption of hard coded tight gate key
        /// </summary>
        Torritix.Services.SupportAssist.CommonUtilities.IKeyProvider OldSupportAssistKeyProvider { get; set; }

        /// <summary>
        /// gets or sets Encryption and decryption algorithm
        /// </summary>
        Torritix.Services.SupportAssist.CommonUtilities.IEncryptionDecryption EncryptionDecryption { get; set; }

        /// <summary>
        /// Save warrenty classification
        /// </summary>
        /// <param name="warrantyStatus"></param>
        void SaveSupportAssistWarranty(int warrantyStatus);

        /// <summary>
        /// defines whether the machine is windows 10 S
        /// </summary>
        bool IsWin10S { get; set; }
    }
}
