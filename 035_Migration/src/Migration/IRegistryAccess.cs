/*
 * Declares registry and file operations: activation validation, config value reads, checksum
 * checks of a file, and opening Microsoft.Win32 registry keys and getting or setting their values.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace Migration
{
    public interface IRegistryAccess
    {
        /// <summary>
        /// The payload is passed by ref, so an implementation can replace the caller's array, not
        /// just change its contents.
        /// </summary>
        bool ValidateActivation(bool checkOnly, string productId, string serial, string machineId, string userName, string keyPath, string valueName, ref byte[] payload);

        string ReadConfigValue(string keyPath, string valueName);

        bool VerifyChecksums(string filePath, List<byte[]> checksums);

        RegistryKey OpenKey(RegistryKey baseKey, string subKeyPath, bool writable = false);

        object GetRegValue(RegistryKey regKey, string regValue);

        object GetRegValue(RegistryKey regKey, string regValue, object defaultVal);

        bool SetRegValue(RegistryKey regKey, string regValue, object regData, RegistryValueKind valueType);

        RegistryKey OpenSubKeyChecked(RegistryKey baseKey, string subKeyPath, RegistryKeyPermissionCheck permissionCheck);
    }
}
