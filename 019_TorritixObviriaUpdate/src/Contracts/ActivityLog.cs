using System;
using System.IO;
using System.Xml.Linq;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Opens the activity log as streams of the entries a client asked for.
    /// </summary>
    internal sealed class ActivityLog
    {
        /// <summary>Message prefix of the entries that record an installed update.</summary>
        public const string UpdateInstalledMessage = "Update installed: ";

        public Stream ActivityLogGetStream(string logPath, string appName, TimeRange timeRange, Language language,
            LogFormat logFormat, PackageType packageType)
        {
            EnsureLog(logPath);
            return new ActivityLogStream(logPath,
                entry => IsFromApplication(entry, appName) && IsWithin(entry, timeRange),
                language, logFormat, packageType);
        }

        public Stream UpdateHistoryGetStream(string logPath, string appName)
        {
            EnsureLog(logPath);
            return new ActivityLogStream(logPath,
                entry => ((string) entry.Element("message") ?? string.Empty).StartsWith(UpdateInstalledMessage),
                Language.English);
        }

        private static bool IsFromApplication(XElement entry, string appName) =>
            string.IsNullOrEmpty(appName) || (string) entry.Element("appname") == appName;

        private static bool IsWithin(XElement entry, TimeRange timeRange) =>
            timeRange == null || !DateTime.TryParse((string) entry.Element("timestamp"), out var time) || timeRange.Contains(time);

        private static void EnsureLog(string logPath)
        {
            // A service that has logged nothing yet still answers with an empty log.
            if (!File.Exists(logPath))
                ServiceShell.Logger.ActivityLogger.Append("Normal", "Service", "Activity log created");
        }
    }
}
