/*
 * Holds the uninstaller's shared state and helpers. These are the Appx-trigger flag, which
 * Program.Main sets from the silent argument and UninstallActions reads, the log writer used by
 * each step, and two mutex helpers. Program.Main calls IsMsiexecMutexAcquired before uninstalling,
 * and UninstallActions calls it again before launching msiexec. DisposeMutex releases the
 * uninstaller's own single-instance mutex.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Torritix.Services.SupportAssist.SupportAssistUninstaller
{
    public static class Utility
    {
        public const string UnInstallFolderName = "Uninstall";
        public const string WinmdFileName = "Windows.winmd";
        /// <summary>
        /// Static, so the value set by Main's argument check is seen by every later step in the
        /// process; Main resets it to false after uninstalling.
        /// </summary>
        public static bool isAppxTriggered
        {
            get;
            set;
        }

        /// <summary>
        /// Resolved from the current user's TEMP path; each WriteLog call appends to this single
        /// file.
        /// </summary>
        public static string logFilePath = Path.Combine(Path.GetTempPath(), "SupportAssistUninstaller.log");

        public static void WriteLog(string strLog)
        {
            // Logging is on only when the Logger app setting equals TRUE exactly, since the
            // comparison is case-sensitive. Any failure while opening or writing the file, such as
            // a locked log, is swallowed.
            if (System.Configuration.ConfigurationSettings.AppSettings["Logger"].ToString() == "TRUE")
            {
                try
                {
                    using (StreamWriter write = new StreamWriter(logFilePath, true))
                    {
                        write.WriteLine(string.Format("{0} {1} {2}", DateTime.Now, Assembly.GetExecutingAssembly().GetName().Version.ToString(), strLog));
                    }
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Reports whether the Windows Installer mutex is free, without keeping it. With no msiexec
        /// process running it returns true at once. Otherwise it opens Global\_MSIExecute and
        /// either waits with no time limit (Appx-triggered) or tests it once with WaitOne(0). Any
        /// ownership gained is released in finally. A missing or disposed mutex counts as free;
        /// denied access or an abandoned mutex counts as busy.
        /// </summary>
        public static bool IsMsiexecMutexAcquired(bool isAppxTriggered)
        {
            Mutex mutex = null;
            bool isAcquireMutex = false;
            if (Process.GetProcessesByName("msiexec").Length == 0)
            {
                return true;
            }
            try
            {
                mutex = Mutex.OpenExisting(@"Global\" + "_MSIExecute");
                //The Mutex class wait for msiexec mutex handle sucessfully due to which no appx completion logs was captured so we are acquiring mutex only for appx
                if (isAppxTriggered)
                {
                    isAcquireMutex = mutex.WaitOne();
                }
                else
                {
                    isAcquireMutex = mutex.WaitOne(0);
                }
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                Console.WriteLine("Mutex does not exist.");
                isAcquireMutex = true;
            }
            catch (ObjectDisposedException)
            {
                // Mutex was disposed but not acquired.
                isAcquireMutex = true;
            }
            catch (UnauthorizedAccessException ex)
            {
                Console.WriteLine("Unauthorized access: {0}", ex.Message);
                isAcquireMutex = false;
            }
            catch (AbandonedMutexException ex)
            {
                // An abandoned mutex is treated as not acquired. The wait still gave this thread
                // ownership, so it is released here rather than in finally.
                Console.WriteLine("AbandonedMutexException access: {0}", ex.Message);
                mutex.ReleaseMutex();
                isAcquireMutex = false;
            }
            finally
            {
                if (mutex != null && isAcquireMutex)
                {
                    mutex.ReleaseMutex();
                }
            }
            return isAcquireMutex;
        }

        /// <summary>
        /// Releases ownership of the given mutex. When Main's Mutex constructor did not create the
        /// mutex, the calling thread never owned it. ReleaseMutex then throws ApplicationException,
        /// which is logged here instead of escaping.
        /// </summary>
        public static void DisposeMutex(Mutex mutex)
        {
            if (mutex != null)
            {
                try
                {
                    mutex.ReleaseMutex();
                }
                catch (ApplicationException exception)
                {
                    WriteLog("Exception occred while disposing Mutex : " + exception.Message);
                }
            }
        }
    }
}
