using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BusinessIntelligence.Collection;
using BusinessIntelligenceTransfer;
using BusinessIntelligenceTransfer.Statistics;
using TellaVik.Statistics.ControlConfig;

namespace BIUploadExample
{
    /// <summary>
    /// Usage: BIUploadExample.exe [data folder]. Records one event into [data folder]/desktop/events.bidb,
    /// then initialises the uploader and sends the uap and desktop folders, and waits for the upload.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Trace.Listeners.Add(new ConsoleTraceListener());
            string root = Path.GetFullPath(args.Length > 0 ? args[0] : "bi-example");
            string uapDir = Path.Combine(root, "uap");
            string desktopDir = Path.Combine(root, "desktop");
            Directory.CreateDirectory(uapDir);
            Directory.CreateDirectory(desktopDir);
            const string sn = "EXAMPLE0SN0001";

            // What a desktop app does: store an event, its Hash sealed with the serial number.
            DateTime now = DateTime.UtcNow;
            var evt = new BIEventData
            {
                GUID = Guid.NewGuid().ToString(), ClientTime = now, Subject = (int)BI_SUBJECTS.MYASUS_MAIN,
                Page = (int)BI_PAGES.MYASUS_MAIN, Action = (int)BI_BEHAVIOR.Launch, AppId = (int)DEFAULT_APPID.MyBRIVERIA,
                Category = "example", Label = "start", Count = 1, Lang = "en-US", CallerAppVer = "1.0",
                CallerOSVer = Environment.OSVersion.Version.ToString(), CallerServiceVer = "1.0"
            };
            evt.Hash = new AesDesktopEncryptDecrypt(sn).Encrypt(string.Join(";", evt.Subject, evt.Page, evt.Action, evt.AppId,
                evt.Category, evt.Label, now.ToString("yyyy-MM-dd HH:mm:ss.fff"), evt.CallerAppVer) + ";");
            Console.WriteLine("record event: " + SqliteHelper.WriteEventItemSqliteAsync(evt, Path.Combine(desktopDir, "events.bidb")));

            // What a caller of the library does: init, then send.
            BusinessIntelligenceUploader.Context.Init(string.Empty, Guid.NewGuid().ToString(), sn, "EX100", 10, new DateTime(2024, 1, 1));
            BIUploadManager manager = BusinessIntelligenceUploader.Context.CreateBIUploadManager(true);
            BIUploadStatus status = manager.SendBIReportAsync(uapDir, desktopDir).Result;
            Console.WriteLine("check code: " + BusinessIntelligenceUploader.Context.CheckCode + ", scan: " + status);

            // The upload runs on in the background; the control file it saves last marks its end.
            string configFile = Path.Combine(uapDir, ConfigUtils.ConfigFileName);
            for (int i = 0; i < 300 && status == BIUploadStatus.Success && File.GetLastWriteTimeUtc(configFile) < now; i++)
            {
                Thread.Sleep(100);
            }

            Console.WriteLine("upload run done; files left: " + string.Join(", ", Directory.GetFiles(desktopDir)));
            return 0;
        }
    }
}
