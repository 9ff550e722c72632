using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.IO;
using System.Threading;

namespace pelveRex.Common.Client.Service
{
    /// <summary>
    /// The DSD's log. Messages are queued by any thread and written to LogFile (appSettings key
    /// "DSDLogFile", else DSD/DSD.log in the temp folder) by LoggerMonitor, which the agent runs
    /// on a thread of its own.
    /// </summary>
    public sealed class DSDLogger
    {
        public static DSDLogger Instance { get; } = new DSDLogger();

        public static string LogFile { get; set; } = ConfigurationManager.AppSettings["DSDLogFile"] ?? Path.Combine(Path.GetTempPath(), "DSD", "DSD.log");

        private readonly BlockingCollection<string> _messages = new BlockingCollection<string>();
        private int _monitoring;

        private DSDLogger()
        {
        }

        public void Info(string message)
        {
            Add("INFO", message);
        }

        public void Error(string message, Exception exception)
        {
            Add("ERROR", message + ": " + exception);
        }

        private void Add(string level, string message)
        {
            _messages.Add(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message));
        }

        /// <summary>
        /// Writes queued messages to the log file for the life of the process. Only the first call
        /// monitors; later calls return at once. The monitoring thread is made a background thread
        /// so that it never keeps the process alive.
        /// </summary>
        public void LoggerMonitor()
        {
            if (Interlocked.Exchange(ref _monitoring, 1) == 1)
                return;

            Thread.CurrentThread.IsBackground = true;
            foreach (var line in _messages.GetConsumingEnumerable())
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                    File.AppendAllText(LogFile, line + Environment.NewLine);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
