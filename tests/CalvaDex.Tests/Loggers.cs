using System;
using System.IO;
using Shared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalvaDex.Tests
{
    /// <summary>Registers the launcher's loggers once, as the launcher does before 035's classes read theirs.</summary>
    internal static class Loggers
    {
        internal static readonly string Directory = (string)AppDomain.CurrentDomain.GetData("LogDirectory") ?? Path.Combine(Path.GetTempPath(), "CalvaDexTests-" + Guid.NewGuid().ToString("N"));

        private static readonly object Gate = new object();

        internal static void Ensure()
        {
            lock (Gate)
            {
                if (LogManager.Instance.Loggers.ContainsKey("CdmThisPC"))
                {
                    return;
                }

                // Two instances share one process: Mono completes socket I/O on the worker pool, so
                // the blocking waits of both would otherwise starve it (Windows has I/O threads).
                System.Threading.ThreadPool.SetMinThreads(64, 64);

                LogManager.Instance.Loggers.Add("CdmThisPC", new ConfiguredLogger(new LoggerSettings { FileName = "ThisPC", LogDirectory = Directory, FolderName = "ThisPC" }));
                LogManager.Instance.Loggers.Add("CdmAuditThisPC", new ConfiguredLogger(new LoggerSettings { FileName = "AuditThisPC", LogDirectory = Directory, FolderName = "ThisPC" }));
                LogManager.Instance.Loggers.Add("CdmOtherPC", new ConfiguredLogger(new LoggerSettings { FileName = "OtherPC", LogDirectory = Directory, FolderName = "OtherPC" }));
                LogManager.Instance.Loggers.Add("CdmForNewPC", new ConfiguredLogger(new LoggerSettings { FileName = "ForNewPC", LogDirectory = Directory, FolderName = "ThisPC", LogInNewPC = true, NewPCLoggerKey = "CdmOtherPC" }));
            }
        }

        internal static string Read(string folder, string file)
        {
            string path = Path.Combine(Directory, folder, file + ".log");
            if (!File.Exists(path))
            {
                return string.Empty;
            }

            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
