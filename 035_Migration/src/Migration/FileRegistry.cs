using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Migration
{
    /// <summary>
    /// Creates a File entry dictionary
    /// </summary>
    internal sealed class FileRegistry
    {
        /// <summary>
        /// In-memory File registry to contain entry for all the files migrator encounters 
        /// Example entry in dictionary: ["C:\Users\user1\chromeSetup.exe" , "C:\Users\user1\chromeSetup.exe"]
        /// </summary>
        private readonly ConcurrentDictionary<string, string> m_dicFileCopyRegistry;

        public FileRegistry()
        {
            this.m_dicFileCopyRegistry = new ConcurrentDictionary<string, string>();
        }

        static readonly ILogger Logger = LogManager.Instance.GetLogger(StringHolder.Text);

        static readonly Type logSourceType = typeof(FileRegistry);

        /// <summary>
        /// Adds the file entry to the registry
        /// </summary>
        ///<param name="sKeyValue">Stores file path i.e C:\Users\user1\chrome.exe</param>
        /// <param name="sFileRegistryEntry">Stores file-registry entry in the format {filepathForOldPC,filepathForNewPC} eg. {C:\Users\user1\chrome.exe,C:\DestMigrateHere\user1\chrome.exe}</param>
        public void Register(string sKeyValue, string sFileRegistryEntry)
        {
            Logger.Debug(logSourceType, "Adding <!{0}!> to file registry", sFileRegistryEntry);

            // TryAdd keeps the first value for a key, so a second call with the same old-PC path
            // leaves the earlier entry in place. A null key throws ArgumentNullException.
            m_dicFileCopyRegistry.TryAdd(sKeyValue, sFileRegistryEntry);

            // This message is written whether or not the add took place, so it does not show that
            // the entry was stored.
            Logger.Debug(logSourceType, "Added <!{0}!> to file registry", sFileRegistryEntry);
        }

        /// <summary>
        /// Returns all entries from the registry
        /// </summary>
        /// <returns>Returns the File Copy Registry</returns>
        public List<string> GetAll()
        {
            // Values are copied into a new list, so later changes to the registry do not alter the
            // returned list. Their order follows the dictionary and is not the order of insertion.
            return this.m_dicFileCopyRegistry.Values.ToList();
        }

        /// <summary>
        /// Removes the entry from the File Registry
        /// </summary>
        /// <param name="sKeyValue">File Path on OldPC Drive</param>
        public void Unregister(string sKeyValue)
        {
            Logger.Debug(logSourceType, "Removing <!{0}!> from registry", sKeyValue);
            string sValue = string.Empty;
            // Removing a key that is not present does nothing and does not throw. A null key
            // throws ArgumentNullException.
            m_dicFileCopyRegistry.TryRemove(sKeyValue, out sValue);
        }
    }
}
