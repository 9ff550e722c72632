using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.Obviria.ServiceShell.Logger
{
    /// <summary>
    /// Writes the activity log that clients read back (GetActivityLog, GetLastCheck): a UTF-16 XML
    /// file of LogEntry elements (level, timestamp, appname, message) under LogEntries.
    /// </summary>
    public static class ActivityLogger
    {
        private static readonly object _Sync = new object();

        public static void ActivityNormal(this ILog log, string appName, string message)
        {
            log.Info($"[{appName}] {message}");
            Append("Normal", appName, message);
        }

        public static void Append(string level, string appName, string message)
        {
            lock (_Sync)
            {
                try
                {
                    var path = ServiceCfg.ApplicationData.ActivityLogPathName;
                    var document = File.Exists(path) && new FileInfo(path).Length > 0
                        ? XDocument.Load(path)
                        : new XDocument(new XDeclaration("1.0", "UTF-16", null), new XElement("LogEntries"));
                    document.Root.Add(new XElement("LogEntry",
                        new XElement("level", level),
                        new XElement("timestamp", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff")),
                        new XElement("appname", appName ?? string.Empty),
                        new XElement("message", message ?? string.Empty)));
                    using (var writer = XmlWriter.Create(path, new XmlWriterSettings { Encoding = Encoding.Unicode, Indent = true }))
                        document.Save(writer);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine("The activity log could not be written: " + e.Message);
                }
            }
        }
    }
}
