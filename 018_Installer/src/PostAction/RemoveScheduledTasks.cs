using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

using NLog;

using Microsoft.Win32;

namespace Installer.PostAction
{
    internal static class RemoveScheduledTasks
    {

        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        ///     This task does several things
        ///       1) Removes all DriverScan tasks left behind by our previous version of the ODIS
        ///       2) Removes the DriverScan registry keys of those tasks
        /// This code could be much simpler but we need to manually scan for any old scheduled tasks in the system.  To do this,
        /// we enumerate the Scheduled tasks xml files.  The existance of an XML file indicates the presence of such a task, and 
        /// deleting the file can be used to delete the task.  
        /// 
        /// unfortunately, deleting these task xml files (located at c:\\windows\\system32\\tasks) didn't change the XP registry tree, so
        /// then there would still be an orphaned reference to these unused tasks.  To remedy this, we also manually clean these
        /// references from the xp registry tree (CleanUpScheduledTaskRegistry) - created and maintained by the task scheduler service.  We clean the keys from this registry
        /// hive because the task scheduler service doesn't notice the deletion of the task files and the leftover registry hive still refers to non-existent tasks.
        /// </summary>
        [PostInstallActionAttribute(order: 4)]
        public static bool ActionRemoveScheduledTasks(string installDirectory)
        {

            try
            {
                Log.Info("Scanning for DriverScan scheduled tasks from the SA 2.0 addon");
                // Only files whose names start with the DriverScan prefix are matched, so other
                // tasks in the system Tasks folder are never touched; a missing folder throws and
                // lands in the catch below.
                string[] taskfiles = Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"Tasks"))
                        .Where(file => Path.GetFileName(file).StartsWith(@"Meldanix.DriverScan")).ToArray();
                foreach (var taskfile in taskfiles)
                {
                    string taskname = Path.GetFileName(taskfile);
                    Log.Info("Found a task to clean up:  " + taskname);
                    // The registry is cleaned before the file is deleted, and it is looked up by
                    // the file name, which is the task's name under the TaskCache Tree key.
                    CleanUpScheduledTaskRegistry(taskname);
                    File.Delete(taskfile);

                    Log.Info("Task " + taskname + " cleaned successfully");
                }
            }
            catch (Exception e)
            {
                // One failure stops the remaining tasks from being processed, but the action still
                // reports success so the install continues.
                Log.Warn(e, "Encountered an exception when cleaning up any orphaned scheduled tasks from SA 2.0.");
            }

            // Always true: leftover tasks are cleaned on a best-effort basis and never block the
            // install.
            return true;
        }

        /// <summary>
        /// This action deletes the given task from the task scheduler registry
        /// </summary>
        private static void CleanUpScheduledTaskRegistry(string taskName)
        {
            try
            {
                const string RegTasktreeStub = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Schedule\TaskCache\Tree\";
                const string RegTaskStub = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Schedule\TaskCache\Tasks\";

                string taskTreeRegistry = RegTasktreeStub + taskName;
                // The Tree entry holds the task's Id, which names its matching key under TaskCache
                // Tasks; null means no Tree entry exists.
                string id = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + taskTreeRegistry, "Id", null);
                Log.Info("Updating task scheduler to clean up DriverScan task ID " + id);
                // Without an Id the Tasks key can't be located, so both keys are left alone and
                // only the file is removed.
                if (id != null)
                {
                    string taskRegistry = RegTaskStub + id;

                    // With false, a key that is already gone is not an error. The Tasks key is
                    // removed first, while the Id read from the Tree key is still at hand.
                    Registry.LocalMachine.DeleteSubKey(taskRegistry, false);
                    Registry.LocalMachine.DeleteSubKey(taskTreeRegistry, false);
                }
            }
            catch (Exception e)
            {
                Log.Warn(e, "Encountered an exception when cleaning up any orphaned scheduled tasks from SA 2.0.");
            }
        }
    }
}
