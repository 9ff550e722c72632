/*
 * Copies two embedded JSON settings resources into the package directory when they are missing,
 * then moves them from a default key to a machine-specific key and checks the result.
 * ExtractSettingsFromDlls has to run first so that both files exist, because
 * MigrateEncryptedSettings reads them without checking. The migration step HMACs the export file
 * under the default key and compares that with the stored original hash. If they match, both files
 * are decrypted with the default key and re-encrypted with key bytes built from the system
 * fingerprint. Both files are then decrypted with the fingerprint key and their text is checked
 * for expected markers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;

namespace Migration {
  /// <summary>
  ///   Class SettingsFileMigration.
  /// </summary>
  public static class SettingsFileMigration {
    /// <summary>
    /// The log
    /// </summary>
    private static readonly ILogger log =
        LogManager.Instance.GetLogger(StringHolder.Text);

    /// <summary>
    /// The type reported as the source of the log entries.
    /// </summary>
    private static readonly Type logSourceType = typeof(SettingsFileMigration);

    /// <summary>
    /// Extracts the Both Setting JSON files from the assembly.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static void ExtractSettingsFromDlls()
    {
        log.Info(logSourceType, "Extracting Settings JSON from DLLs started.");
        string settingInfoFilePath = Path.Combine(
            PathProvider.GetPackageDirectory(),
            "SettingsInfo.json");
        // A file that already exists is left alone, so a file already re-encrypted for this
        // machine is never overwritten by the shipped resource copy.
        if (!File.Exists(settingInfoFilePath)) {
            var sourceSettingInfoFileName = "CalvaDex.SettingMigration.SettingsInfo.json";
            System.IO.Stream fileSettingsInfo = typeof(SettingsFileMigration)
                .Assembly.GetManifestResourceStream(sourceSettingInfoFileName);
            var outputSettingInfoFile =
                new FileStream(settingInfoFilePath, FileMode.CreateNew);
            // Copies one byte per iteration for the resource stream's Length. FileMode.CreateNew
            // makes the FileStream constructor throw if the target file was created after the
            // existence check.
            for (var index = 0; index < fileSettingsInfo.Length; index++)
            {
                outputSettingInfoFile.WriteByte((byte)fileSettingsInfo.ReadByte());
            }

            outputSettingInfoFile.Close();
        }

        var settingsExportFilePath = Path.Combine(
            PathProvider.GetPackageDirectory(),
            "SettingsExport.json");
        // The export file is checked and copied on its own, so either file can be restored without
        // touching the other.
        if (!File.Exists(settingsExportFilePath)) {
            var sourceSettingFileName =
                "CalvaDex.SettingMigration.SettingsExport.json";
            System.IO.Stream fileSettings = typeof(SettingsFileMigration)
                .Assembly.GetManifestResourceStream(sourceSettingFileName);
            var outputSettingFile =
                new FileStream(settingsExportFilePath, FileMode.CreateNew);
            for (var index = 0; index < fileSettings.Length; index++)
            {
                outputSettingFile.WriteByte((byte)fileSettings.ReadByte());
            }

            outputSettingFile.Close();
        }

        log.Info(logSourceType, "Extracting Settings JSON from DLLs completed.");
    }

    /// <summary>
    /// Re-encrypts the settings JSON files with the system-specific key when they are still
    /// encrypted with the default key, then decrypts them with the system-specific key.
    /// </summary>
    /// <returns>True if both decrypted files hold the expected settings; otherwise, false.</returns>
      [ExcludeFromCodeCoverage]
    public static bool MigrateEncryptedSettings() {
            log.Info(logSourceType, "Starting encryption/decryption of Settings JSON files");
            var fileEncryptDecrypt = new SettingsEncryptor();
            var settingFilePath = Path.Combine(
               PathProvider.GetPackageDirectory(),
               "SettingsInfo.json");
            var settingExportFilePath = Path.Combine(
               PathProvider.GetPackageDirectory(),
               "SettingsExport.json");
            // Obtain the system fingerprint and use it as the system-specific key.
            byte[] systemInfo = Encoding.UTF8.GetBytes(
               SystemInformationUtil.GetCompleteSystemInfoString());

            log.Info(logSourceType, "System fingerprint obtained successful");
            // The raw encrypted bytes are read here only to compute the HMAC fingerprint; they are
            // not decrypted at this point.
            var settingsExportBytes = File.ReadAllBytes(settingExportFilePath);
            var hashOfSettingsExport = fileEncryptDecrypt.CalculateHmac(
                PathProvider.DefaultKey, settingsExportBytes);

            // A matching Base64 HMAC means the export file is still byte-for-byte the shipped
            // version. Once it has been re-encrypted its bytes change, so later runs skip this
            // branch and the files are not re-encrypted again.
            if (string.Equals(
                    PathProvider.GetOriginalSettingsHash(),
                    Convert.ToBase64String(hashOfSettingsExport))) {
                log.Info(logSourceType, "Starting decryption of Settings JSON files for the first time started");
                var deviceKeyFromOldExportSettings =
                    fileEncryptDecrypt.DecryptFileOrRethrow(PathProvider.DefaultKey, PathProvider.DefaultIV, settingFilePath, true);
                var deviceKeyFromNewExportSettings =
                    fileEncryptDecrypt.DecryptFileOrRethrow(PathProvider.DefaultKey, PathProvider.DefaultIV, settingExportFilePath, true);
                log.Info(logSourceType, "Starting decryption of Settings JSON files for the first time completed");
                log.Info(logSourceType, "Starting encryption of Settings JSON files using system-specific key started");
                // The system fingerprint bytes replace the default key, while the IV stays the
                // default one. This ties the files to whatever system information string the
                // machine reports.
                fileEncryptDecrypt.EncryptSettingsJson(systemInfo, PathProvider.DefaultIV, settingFilePath);
                fileEncryptDecrypt.EncryptSettingsJson(systemInfo, PathProvider.DefaultIV, settingExportFilePath);
                log.Info(logSourceType, "Starting encryption of Settings JSON files using system-specific key completed");
            }

            log.Info(logSourceType, "Extracting Settings JSON files using system-specific key started");
            // Decryption with the fingerprint key runs on every call, not only right after
            // migrating, so the method also verifies files that were re-encrypted in earlier runs.
            var newSettingsJsonText = Encoding.UTF8.GetString(
                fileEncryptDecrypt.DecryptFileOrRethrow(
                    systemInfo, PathProvider.DefaultIV, settingExportFilePath, false));
            // Removes every U+FEFF byte-order-mark character that the decoded text may contain, so
            // only the JSON content is left for the marker checks.
            newSettingsJsonText =
                newSettingsJsonText.Replace("\uFEFF", string.Empty);
            var oldSettingsJsonText = Encoding.UTF8.GetString(
                fileEncryptDecrypt.DecryptFileOrRethrow(
                    systemInfo, PathProvider.DefaultIV, settingFilePath, false));
            oldSettingsJsonText =
                oldSettingsJsonText.Replace("\uFEFF", string.Empty);
            log.Info(logSourceType, "Extracting Settings JSON files using system-specific key completed");

            // Both marker strings have to appear. If decryption with this machine's key produces
            // text without them, the method returns false instead of reporting success.
            if (oldSettingsJsonText.Contains("Settings") &&
                newSettingsJsonText.Contains("SettingId")) {
                log.Info(logSourceType, "Finishing encryption/decryption of Settings JSON files");
                return true;
            }
            log.Info(logSourceType, "System-specific key doesn't match the encryted file key");
            return false;
        }
  }
}
