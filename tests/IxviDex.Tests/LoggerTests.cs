using System;
using System.IO;
using Shared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxviDex.Tests
{
    /// <summary>
    /// Registers the launcher's main loggers once, as the launcher does before any library class
    /// reads its logger.
    /// </summary>
    internal static class Loggers
    {
        internal static readonly string Directory = Path.Combine(Path.GetTempPath(), "IxviDexTests-" + Guid.NewGuid().ToString("N"));

        private static readonly object Gate = new object();

        internal static void Ensure()
        {
            lock (Gate)
            {
                if (LogManager.Instance.Loggers.ContainsKey("CdmThisPC"))
                {
                    return;
                }

                LogManager.Instance.Loggers.Add("LocalCdmThisPC", new ConfiguredLogger(new LoggerSettings { FileName = "LocalCdmThisPC", LogDirectory = Directory, FolderName = "ThisPC", FormatMessage = true }));
                LogManager.Instance.Loggers.Add("CdmThisPC", new ConfiguredLogger(new LoggerSettings { FileName = "ThisPC", LogDirectory = Directory, FolderName = "ThisPC", MaskLog = true, UnMaskedLoggerKey = "LocalCdmThisPC" }));
                LogManager.Instance.Loggers.Add("CdmOtherPC", new ConfiguredLogger(new LoggerSettings { FileName = "OtherPC", LogDirectory = Directory, FolderName = "OtherPC", LogInNewPC = true, NewPCLoggerKey = "CdmThisPC" }));
            }
        }

        internal static string Read(string folder, string file)
        {
            using (var stream = new FileStream(Path.Combine(Directory, folder, file + ".log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }

    public class LoggerTests
    {
        [Fact]
        public void RegisteredLoggerWritesEachLevelUnderItsOwnName()
        {
            Loggers.Ensure();
            ILogger logger = LogManager.Instance.GetLogger(null);
            string id = Guid.NewGuid().ToString("N");

            logger.Info(typeof(LoggerTests), "info " + id);
            logger.LogError(typeof(LoggerTests), "error " + id, new InvalidOperationException("boom"));
            logger.Warning(typeof(LoggerTests), "warning {0}", id);
            logger.LogFatal(typeof(LoggerTests), "fatal " + id);
            logger.DebugFormat(typeof(LoggerTests), "debug {0}", id);
            logger.Trace(typeof(LoggerTests), "trace {not a format} " + id);

            string text = Loggers.Read("ThisPC", "ThisPC");
            Assert.Matches("INFO +info " + id, text);
            Assert.Matches("ERROR +error " + id, text);
            Assert.Contains("boom", text);
            Assert.Matches("WARN +warning " + id, text);
            Assert.Matches("FATAL +fatal " + id, text);
            Assert.Matches("DEBUG +debug " + id, text);
            Assert.Matches("DEBUG +trace \\{not a format\\} " + id, text);
        }

        [Fact]
        public void LevelChecksFollowTheConfiguredLevel()
        {
            Loggers.Ensure();
            var logger = (ConfiguredLogger)LogManager.Instance.GetLogger("CdmThisPC");
            var inner = (log4net.Repository.Hierarchy.Logger)logger.Logger.Logger;
            log4net.Core.Level before = inner.Level;
            try
            {
                inner.Level = log4net.Core.Level.Warn;
                Assert.False(logger.IsDebugEnabled);
                Assert.False(logger.IsInfoEnabled);
                Assert.True(logger.IsWarnEnabled);
                Assert.True(logger.IsErrorEnabled);
                Assert.True(logger.IsFatalEnabled);

                string id = Guid.NewGuid().ToString("N");
                logger.Info(typeof(LoggerTests), "dropped " + id);
                Assert.DoesNotContain("dropped " + id, Loggers.Read("ThisPC", "ThisPC"));
            }
            finally
            {
                inner.Level = before;
            }
        }

        [Fact]
        public void LoggerSetNotToCreateItsFileWritesNothingAndDoesNotThrow()
        {
            var logger = new ConfiguredLogger(new LoggerSettings { FileName = "Off", LogDirectory = Loggers.Directory, FolderName = "Off", CreateFile = false });

            Assert.False(logger.IsErrorEnabled);
            logger.LogError(typeof(LoggerTests), "error");
            logger.FormatInfo(typeof(LoggerTests), "info {0}", 1);
            Assert.False(Directory.Exists(Path.Combine(Loggers.Directory, "Off")));
        }

        [Fact]
        public void MaskedLogHidesPrivateValuesAndItsUnmaskedMirrorKeepsThem()
        {
            Loggers.Ensure();
            string id = Guid.NewGuid().ToString("N");

            LogManager.Instance.GetLogger("CdmThisPC").FormatInfo(typeof(LoggerTests), "copy <!{0}!> id <#{1}#>", "C:\\Users\\someone", id);

            string masked = Loggers.Read("ThisPC", "ThisPC");
            Assert.Contains("copy " + RemoteLogWriter.Mask + " id " + id, masked);
            Assert.DoesNotContain("someone", masked);
            string mirror = Loggers.Read("ThisPC", "LocalCdmThisPC");
            Assert.Contains("copy <!C:\\Users\\someone!> id <#" + id + "#>", mirror);
        }
    
        [Fact]
        public void ForwardedLineIsRaisedForTheOtherLoggerInItsFormat()
        {
            Loggers.Ensure();
            string id = Guid.NewGuid().ToString("N");
            var raised = new System.Collections.Generic.List<string>();
            LogCallback listener = (message, logger, level) => raised.Add(logger + "|" + level + "|" + message);
            EventBus.Notified += listener;
            try
            {
                LogManager.Instance.GetLogger("CdmOtherPC").Warn(typeof(LoggerTests), "sent <!secret!> " + id);
            }
            finally
            {
                EventBus.Notified -= listener;
            }

            Assert.Equal(new[] { "CdmThisPC|WARN|sent " + RemoteLogWriter.Mask + " " + id }, raised.ToArray());
            Assert.Contains("sent <!secret!> " + id, Loggers.Read("OtherPC", "OtherPC"));
        }
    }
}
