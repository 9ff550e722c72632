/*
 * Works out which files must be copied from an old PC to a new one by matching file sightings
 * reported from both sides. Each sighting reaches AddFile with a flag telling whether it came from
 * the new PC. A name-keyed map records which side saw a name first. An old-PC sighting goes into
 * the to-be-copied registry until a new-PC sighting of the same name takes it out.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

namespace Migration
{
    internal sealed class FileMigrationPlanner
    {
        static readonly ILogger logger = LogManager.Instance.GetLogger(null);
        static readonly Type _type = MethodBase.GetCurrentMethod().DeclaringType;

        readonly char oldPCDrive;
        readonly char newPCDrive;
        readonly FileRegistry toBeCopiedFileList;
        /// <summary>
        /// Maps a file name to the flag of the side that saw it first; an entry exists only while
        /// that name has been seen from one side alone.
        /// </summary>
        readonly ConcurrentDictionary<string, bool> registry;
        public FileMigrationPlanner(char oldPCDriveInput, char newPCDriveInput)
        {
            oldPCDrive = oldPCDriveInput;
            newPCDrive = newPCDriveInput;
            toBeCopiedFileList = new FileRegistry();
            registry = new ConcurrentDictionary<string, bool>();
        }

        public char OldPCDrive { get { return oldPCDrive; } }
        public char NewPCDrive { get { return newPCDrive; } }
        public FileRegistry ToBeCopiedFileList { get { return toBeCopiedFileList; } }

        public void AddFile(string oldFilePath, string oldCommonPartFilePath, bool newPCRegistryCheck)
        {
            logger.Debug(_type, "Start Implementation: Add. FileName = <!{0}!>. NewPC: {1}", oldFilePath, newPCRegistryCheck);
            // The key drops the directory, so "x/a.txt" and "y/a.txt" share the entry "a.txt".
            String fileName = Path.GetFileName(oldFilePath);

            bool temp = default;
            // The lock makes the add, lookup and remove below act as one step.
            lock (registry)
            if(registry.TryAdd(fileName, newPCRegistryCheck))
            {
                if (!newPCRegistryCheck)
                {
                    logger.Debug(_type, "<!{0}!> not present in registry. Adding to ToBeCopied list.", oldFilePath);
                    // The common part comes first: "share" and "x/a.txt" give "share/x/a.txt".
                    ToBeCopiedFileList.Register(fileName, string.Join("/", oldCommonPartFilePath, oldFilePath));
                }
            }
            else if (registry.TryGetValue(fileName, out temp) && temp != newPCRegistryCheck)
            {
                // Only an old-PC first sighting added a to-be-copied entry, so only a new-PC match
                // has one to remove.
                if (newPCRegistryCheck)
                {
                    logger.Debug(_type, "Old PC had added the entry: <!{0}!> to registry first. New PC entry found now hence removing from ToBeCopied list", oldFilePath);
                    ToBeCopiedFileList.Unregister(fileName);
                }
                logger.Debug(_type, "Removing <!{0}!> from registry", oldFilePath);
                // A sighting from the other PC clears the key, so a later sighting counts as a
                // first one again; a repeat from the same PC is ignored.
                registry.TryRemove(fileName, out temp);
            }
            logger.Debug(_type, "End Implementation: Add. FileName = <!{0}!>", oldFilePath);
        }
    }
}
