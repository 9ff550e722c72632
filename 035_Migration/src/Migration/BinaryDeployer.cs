/*
 * Writes a fixed set of helper files from embedded resources to disk, picking the 64-bit or 32-bit
 * resource set and target folder by the operating system's bitness. DeployBinaries first calls
 * DeleteBinaries, which empties the folder remembered from the previous deployment and hands two
 * settings JSON files under the store's root path to the text checker. It then copies each
 * resource byte by byte into the newly chosen folder. Both methods share the target folder through
 * a static field, and failures are logged rather than thrown.
 */
using CalvaDex.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Migration
{
    public static class BinaryDeployer
    {
        private static readonly ILogger log = LogManager.Instance.GetLogger(string.Empty);
        private static readonly Type classType = MethodBase.GetCurrentMethod().DeclaringType;
        /// <summary>
        /// Each name is both the output file name and the suffix of its embedded resource name, and
        /// the list order is the copy order.
        /// </summary>
        private static readonly List<string> fileNames = new List<string>()
        {
                    "TorritixFileTransferUtil.exe",
                    "TorritixSearchService.exe",
                    "TorritixSearchUtil.exe",
                    "Everything.ini"
        };
        /// <summary>
        /// Set only in DeployBinaries and empty before the first deploy; on the 64-bit branch it
        /// ends with a directory separator, because output paths are built by plain concatenation
        /// at the File.Open call.
        /// </summary>
        private static string contentBottomDir = string.Empty;
        public static void DeployBinaries(IFileStore directoryService, IFileTransfer fileTransfer, IFileStreamProvider streamProvider, ITextChecker fileService, FileInfoOperation fileOperation, IFileLocator fileLocator)
        {
            // Runs before a new folder is chosen, so it cleans the folder from the preceding call
            // while contentBottomDir still holds it.
            DeleteBinaries(directoryService, fileService, fileOperation, fileLocator);
            string fileName = string.Empty;
            log.Info(classType, "Started execution, creating all binaries");
            try
            {
                string nameSpace;
                if (Environment.Is64BitOperatingSystem)
                {
                    log.Info(classType, "Found higher bit machine");
                    nameSpace = "CalvaDex.Binaries.Binaries64bit.";
                    string tempDir = Path.Combine(Path.GetTempPath(), "Binaries64bit") + Path.DirectorySeparatorChar;
                    // The folder is cleared before writing because File.Open with
                    // FileMode.CreateNew throws IOException when a target file already exists.
                    DirectoryHelper.DeleteDirectory(tempDir);
                    contentBottomDir = tempDir;
                }
                else
                {
                    log.Info(classType, "Found lower bit machine");
                    nameSpace = "CalvaDex.Binaries.Binaries32bit.";
                    string cfuUpgradeExtractFolder = Constants.CfuUpgradeExtractFolder;
                    DirectoryHelper.DeleteDirectory(cfuUpgradeExtractFolder);
                    contentBottomDir = cfuUpgradeExtractFolder;
                }
                foreach (string name in fileNames)
                {
                    fileName = name;
                    if (directoryService != null && !directoryService.Exists(contentBottomDir))
                    {
                        log.Info(classType, "creating binaries directory");
                        var dir = directoryService.GetDirectory(contentBottomDir);
                    }
                    // The resource name is the bitness namespace plus the file name, for example
                    // "CalvaDex.Binaries.Binaries64bit.Everything.ini".
                    Stream stream = streamProvider != null ? streamProvider.OpenStream(nameSpace + name) : null;
                    FileStream outputFile = File.Open(contentBottomDir + name, FileMode.CreateNew);
                    int index = 0;
                    // Copies stream.Length bytes one at a time through WriteChunk; if fileTransfer
                    // is null the bytes are still read but the created file stays empty.
                    while (index < stream.Length)
                    {
                        fileTransfer?.WriteChunk(outputFile, (byte)stream.ReadByte());
                        index++;
                    }
                    outputFile.Close();
                }
            }
            catch (Exception ex)
            {
                // The catch wraps the whole loop, so one failure stops the remaining files, and
                // fileName identifies the file that was in progress.
                log.Info(classType, "opening executable failed " + fileName, ex);
            }
        }
        public static void DeleteBinaries(IFileStore directoryService, ITextChecker fileService, FileInfoOperation fileOperation, IFileLocator fileLocator)
        {

            log.Info(classType, "Deleting binaries");
            try
            {
                if (directoryService != null)
                {
                    if (directoryService.Exists(contentBottomDir))
                    {
                        var containsFiles = fileLocator?.GetFiles(contentBottomDir);
                        for (int i = 0; i < containsFiles.Length; i++)
                        {
                            FileInfo file = containsFiles[i];
                            log.Info(classType, "Deleting <" + file?.Name + ">");
                            fileOperation?.Delete(file);
                        }
                        directoryService?.SetReadOnly(contentBottomDir, true);
                    }
                }
                log.Info(classType, "Deleting SettingsInfo.json file and SettingsExport.json");
                // With a null directoryService the root path is null, Path.Combine throws
                // ArgumentNullException and the catch below logs it, leaving both settings files
                // untouched.
                string filePath = Path.Combine(directoryService?.GetRootPath(), "SettingsInfo.json");
                if (fileService != null)
                {
                    // The two settings files are checked separately, so SettingsExport.json is
                    // still passed to Apply when SettingsInfo.json fails IsValid.
                    if (fileService.IsValid(filePath))
                    {
                        fileService.Apply(Path.Combine(directoryService?.GetRootPath(), "SettingsInfo.json"));
                    }
                }
                string exportFile = Path.Combine(directoryService?.GetRootPath(), "SettingsExport.json");
                if (fileService != null)
                {
                    if (fileService.IsValid(exportFile))
                    {
                        fileService.Apply(Path.Combine(directoryService?.GetRootPath(), "SettingsExport.json"));
                    }
                }
                log.Info(classType, "Finished execution, Deleting Binaries Directory and Settings json Files");
            }
            catch (Exception ex)
            {
                // Errors are logged at Info level and swallowed, so DeployBinaries goes on to copy
                // files even when cleanup fails.
                log.Info(classType, "Exception occured deleting file", ex);
            }
            log.Info(classType, "End Implementation DeletingAllBinaries()");
        }
    }
}
