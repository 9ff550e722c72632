// Stands in for the vendor's catalog and download servers and its telemetry endpoint, on this
// machine: builds signed catalogs for this machine with two example packages and serves them.
// It also stands in for the packages' installers: the packages are copies of this program, and a
// copy run with /s (a silent install) records that it ran in <copy>.log and ends with code 0.
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Stubs.ObviriaCatalog
{
    public static class Program
    {
        /// <summary>
        /// Usage: ObviriaCatalogServer [--folder=DIR] [--port=8732] [--telemetry-port=8733] [--system-id=ID] [--trust=FILE] [--serve-only]
        /// --trust copies the signer certificate to FILE (the service's Catalog/TrustedSignerCertificate);
        /// --serve-only serves the folder as it is, without building catalogs into it.
        /// A package's copy of this program run with /s is its installer.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Contains("/s"))
            {
                File.AppendAllText(Path.ChangeExtension(typeof(Program).Assembly.Location, ".log"), $"installed {DateTime.Now:o}\n");
                return 0;
            }
            string Arg(string name, string fallback) =>
                args.Where(a => a.StartsWith("--" + name + "=")).Select(a => a.Substring(name.Length + 3)).LastOrDefault() ?? fallback;

            var folder = Arg("folder", Path.Combine(Path.GetTempPath(), "obviria-catalog"));
            var baseUrl = $"http://127.0.0.1:{Arg("port", "8732")}/catalog/";
            var sku = "/sys/class/dmi/id/product_sku";
            var systemId = Arg("system-id", File.Exists(sku) && File.ReadAllText(sku).Trim().Length > 0 ? File.ReadAllText(sku).Trim() : "0");

            var builder = new CatalogBuilder(folder);
            if (!args.Contains("--serve-only"))
                builder.Build(baseUrl, systemId, Environment.OSVersion.Platform == PlatformID.Unix ? "Linux" : "Microsoft",
                Environment.OSVersion.Version.ToString(2), Environment.Is64BitOperatingSystem ? "x64" : "x86",
                new[]
                {
                    new StubPackage { Id = "DRV-0001", Name = "Example chipset driver", Version = "2.1", Criticality = "Urgent" },
                    new StubPackage { Id = "ISV-0001", Name = "Example ISV audio driver", Version = "5.0", Isv = true }
                });
            var trust = Arg("trust", null);
            if (trust != null && File.Exists(builder.CertificatePath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(trust)));
                File.Copy(builder.CertificatePath, trust, true);
            }

            var stop = new ManualResetEvent(false);
            using (new HttpFileServer(baseUrl, folder))
            using (var telemetry = new HttpFileServer($"http://127.0.0.1:{Arg("telemetry-port", "8733")}/telemetry/", null))
            {
                Console.WriteLine($"Serving {folder} at {baseUrl}; telemetry at {telemetry.Prefix}; Ctrl+C or \"stop\" stops");
                new Thread(() =>
                {
                    string line;
                    while ((line = Console.ReadLine()) != null && line.Trim() != "stop")
                    {
                    }
                    if (line != null)
                        stop.Set();
                }) { IsBackground = true }.Start();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                while (!stop.WaitOne(500))
                {
                    while (telemetry.Posts.TryDequeue(out var post))
                        Console.WriteLine("Telemetry: " + post);
                }
            }
            return 0;
        }
    }
}
