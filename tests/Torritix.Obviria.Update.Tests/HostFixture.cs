using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Stubs.ObviriaCatalog;
using Torritix.Obviria.ServiceShell.Host;

namespace Torritix.Obviria.Update.Tests
{
    /// <summary>
    /// The service-shell host in its own process (own data folder and state map), serving IUpdate
    /// on a free loopback port, with the catalog and telemetry stand-ins in this process.
    /// </summary>
    public sealed class HostFixture : IDisposable
    {
        public const string SystemId = "0A1B";
        private readonly Process _Host;
        private readonly Process _Catalog;
        private readonly ChannelFactory<IUpdate> _Factory;
        private readonly System.Text.StringBuilder _Log = new System.Text.StringBuilder();

        public HostFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "obviria-" + Guid.NewGuid().ToString("N"));
            var data = Path.Combine(Root, "data");
            Directory.CreateDirectory(data);
            Directory.CreateDirectory(Path.Combine(Root, "tmp"));
            CatalogUrl = $"http://127.0.0.1:{FreePort()}/catalog/";
            var telemetryUrl = $"http://127.0.0.1:{FreePort()}/telemetry/";
            CatalogFolder = Path.Combine(Root, "catalog");
            Builder = new CatalogBuilder(CatalogFolder);
            Build(Builder);
            File.Copy(Builder.CertificatePath, Path.Combine(data, "TrustedSigner.cer"));
            File.WriteAllText(Path.Combine(data, "ServiceCfg.xml"),
                "<Configuration>" +
                $"<Group Name=\"Catalog\"><Property Name=\"FolderUrls\"><ValueList><Value>{CatalogUrl}</Value></ValueList></Property></Group>" +
                $"<Group Name=\"Inventory\"><Property Name=\"SystemId\"><Value>{SystemId}</Value></Property></Group>" +
                $"<Group Name=\"Eventing\"><Property Name=\"TelemetryUrl\"><Value>{telemetryUrl}</Value></Property></Group>" +
                "<Group Name=\"Applicability\"><Property Name=\"CacheTimeoutPeriod\"><Value>0.00:00:00.0000000</Value></Property></Group>" +
                "</Configuration>");
            _Catalog = Start("ObviriaCatalogServer.exe",
                $"--serve-only --folder=\"{CatalogFolder}\" --port={new Uri(CatalogUrl).Port} --telemetry-port={new Uri(telemetryUrl).Port}",
                "Serving", line =>
                {
                    if (line.StartsWith("Telemetry: "))
                        TelemetryPosts.Enqueue(line);
                });

            var address = $"net.tcp://127.0.0.1:{FreePort()}/Obviria/Update";
            _Host = Start("Torritix.Obviria.ServiceShell.Host.exe", $"--data=\"{data}\" --address={address}", "Serving IUpdate", line =>
            {
                lock (_Log)
                    _Log.AppendLine(line);
            });
            _Factory = new ChannelFactory<IUpdate>(UpdateHost.CreateBinding(), address);
            Update = _Factory.CreateChannel();
        }

        /// <summary>
        /// Starts a program of the test's folder under Mono with its own temp folder and waits for
        /// the line that says it is ready; later lines go to the handler.
        /// </summary>
        private Process Start(string program, string arguments, string readyLine, Action<string> onLine)
        {
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program)}\" {arguments}")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            start.EnvironmentVariables["TMPDIR"] = Path.Combine(Root, "tmp");
            var process = Process.Start(start);
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith(readyLine))
            {
            }
            new Thread(() =>
            {
                string next;
                while ((next = process.StandardOutput.ReadLine()) != null)
                    onLine(next);
            }) { IsBackground = true }.Start();
            return process;
        }

        public string Root { get; }
        public string CatalogUrl { get; }
        public string CatalogFolder { get; }
        public CatalogBuilder Builder { get; }
        public System.Collections.Concurrent.ConcurrentQueue<string> TelemetryPosts { get; } = new System.Collections.Concurrent.ConcurrentQueue<string>();
        public IUpdate Update { get; }

        public string HostLog
        {
            get
            {
                lock (_Log)
                    return _Log.ToString();
            }
        }

        /// <summary>
        /// Builds this machine's catalogs: two updates for it, one for another model, one ISV update.
        /// Their installers run and record that they ran, except the ISV update's, which cannot run here.
        /// </summary>
        public void Build(CatalogBuilder builder) =>
            builder.Build(CatalogUrl, SystemId, Environment.OSVersion.Platform == PlatformID.Unix ? "Linux" : "Microsoft",
                Environment.OSVersion.Version.ToString(2), Environment.Is64BitOperatingSystem ? "x64" : "x86",
                new[]
                {
                    new StubPackage { Id = "DRV-0001", Name = "Chipset", Version = "2.1", Criticality = "Urgent" },
                    new StubPackage { Id = "DRV-0002", Name = "Network", Version = "1.4" },
                    new StubPackage { Id = "DRV-0099", Name = "Other model", SystemId = "FFFF" },
                    new StubPackage { Id = "ISV-0001", Name = "Audio", Version = "5.0", Isv = true, Content = System.Text.Encoding.ASCII.GetBytes("MZ no program") }
                });

        /// <summary>Waits for the operation to end and returns its result.</summary>
        public OperationResult Wait(Guid operationId)
        {
            var watch = Stopwatch.StartNew();
            while (!Update.GetOperationProgress(operationId).IsCompleted)
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(60))
                    lock (_Log)
                        throw new TimeoutException("Operation " + operationId + " did not end; host output:\n" + _Log);
                Thread.Sleep(50);
            }
            return Update.GetOperationResult(operationId);
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            try
            {
                ((IClientChannel) Update).Abort();
                foreach (var process in new[] { _Host, _Catalog })
                {
                    process.StandardInput.WriteLine("stop");
                    if (!process.WaitForExit(15000))
                        process.Kill();
                }
            }
            finally
            {
                Directory.Delete(Root, true);
            }
        }
    }
}
