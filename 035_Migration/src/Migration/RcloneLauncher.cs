using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Migration
{
    /// <summary>
    /// Starts the file transfer tool (RcloneSettings.ExecutablePath). Log lines the tool writes as
    /// JSON (--use-json-log, which rclone builds without the vendor's log format understand) are
    /// handed on in the tool's line form "date time LEVEL  : path: size: message" and
    /// "date time INFO  : bytes / total, percent%, speed, &lt;|ETA|&gt; eta".
    /// </summary>
    public static class RcloneLauncher
    {
        /// <summary>The tool's process, hidden and redirected, with the server URL in RCLONE_HTTP_URL when given.</summary>
        public static Process Create(string arguments, string httpUrl = null)
        {
            var process = new Process();
            process.StartInfo.FileName = RcloneSettings.ExecutablePath;
            process.StartInfo.Arguments = arguments;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.StandardOutputEncoding = Encoding.UTF8;
            process.StartInfo.StandardErrorEncoding = Encoding.UTF8;
            if (httpUrl != null)
            {
                process.StartInfo.EnvironmentVariables["RCLONE_HTTP_URL"] = httpUrl;
            }

            return process;
        }

        /// <summary>
        /// Starts the process. With handlers, both streams are read and each line goes to the
        /// handler of its stream (none: the line is dropped); destination is the folder a copy writes to.
        /// </summary>
        public static void Start(Process process, Action<string> onOutput = null, Action<string> onError = null, string destination = null)
        {
            ConsoleEncodingSetter.Apply(process.StartInfo.FileName);
            process.OutputDataReceived += (sender, e) => { if (e.Data != null && onOutput != null) ToLines(e.Data, destination).ForEach(onOutput); };
            process.ErrorDataReceived += (sender, e) => { if (e.Data != null && onError != null) ToLines(e.Data, destination).ForEach(onError); };
            process.Start();
            ProcessCloser.Attach(process);
            if (onOutput != null || onError != null)
            {
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }
        }

        /// <summary>
        /// A JSON log line of the tool in the vendor's line form (other lines as they are). A progress
        /// line also gives "path: size: Copy started" for each file being copied, as the vendor's build
        /// reports the start of each copy.
        /// </summary>
        public static List<string> ToLines(string data, string destination)
        {
            var lines = new List<string>();
            if (!data.StartsWith("{", StringComparison.Ordinal))
            {
                lines.Add(data);
                return lines;
            }

            JObject entry;
            try
            {
                entry = JObject.Parse(data);
            }
            catch (Newtonsoft.Json.JsonException)
            {
                lines.Add(data);
                return lines;
            }

            DateTime time = entry.Value<DateTime?>("time") ?? DateTime.Now;
            string prefix = time.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + (entry.Value<string>("level") ?? "info").ToUpperInvariant().PadRight(6) + ": ";
            JObject stats = entry["stats"] as JObject;
            if (stats != null)
            {
                long bytes = stats.Value<long>("bytes");
                long total = stats.Value<long>("totalBytes");
                foreach (JToken file in stats["transferring"] ?? new JArray())
                {
                    lines.Add(prefix + file.Value<string>("name") + ": " + file.Value<long>("size").ToString(CultureInfo.InvariantCulture) + ": Copy started");
                }

                lines.Add(string.Format(CultureInfo.InvariantCulture, "{0}{1} / {2}, {3}%, {4:0.0}, <|ETA|> {5}", prefix, bytes, total, total > 0 ? bytes * 100 / total : 0, stats.Value<double>("speed"), stats["eta"]?.ToString() ?? "-"));
                return lines;
            }

            string item = entry.Value<string>("object");
            if (item == null)
            {
                lines.Add(prefix + entry.Value<string>("msg"));
                return lines;
            }

            string copy = destination == null ? null : Path.Combine(destination, item);
            long size = copy != null && File.Exists(copy) ? new FileInfo(copy).Length : 0;
            lines.Add(prefix + item + ": " + size.ToString(CultureInfo.InvariantCulture) + ": " + entry.Value<string>("msg"));
            return lines;
        }
    }
}
