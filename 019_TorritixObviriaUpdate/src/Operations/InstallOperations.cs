using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects;
using Torritix.Obviria.Update.Plugin;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Downloads update packages into the service's download folder and checks their MD5 hashes.
    /// </summary>
    public class DownloadOperation : Operation
    {
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(DownloadOperation));
        protected readonly List<TorritixUpdatePackageInfo> Packages;
        protected readonly ProxyInfo ProxyInfo;
        private readonly Uri _CatalogLocation;

        /// <param name="catalogLocation">The catalog the packages come from; packages that name no
        /// base location are looked up next to it.</param>
        public DownloadOperation(ApplicationInfo applicationInfo, List<TorritixUpdatePackageInfo> packages, ProxyInfo proxyInfo,
            Uri catalogLocation = null)
            : base(applicationInfo)
        {
            Packages = packages ?? new List<TorritixUpdatePackageInfo>();
            ProxyInfo = proxyInfo;
            _CatalogLocation = catalogLocation;
        }

        protected override List<TorritixUpdatePackageInfo> RequestedPackages => Packages;

        public static string DownloadFolder => Path.Combine(ServiceCfg.ApplicationData.TempPath, "Downloads");

        public static string LocalPath(TorritixUpdatePackageInfo package) =>
            Path.Combine(DownloadFolder, package.PackageId + "_" + Path.GetFileName(package.Path.Replace('\\', '/')));

        protected override OperationResult Execute(CancellationToken cancellationToken)
        {
            DownloadAll(cancellationToken, 1f);
            return new UpdatesResult { Updates = Packages };
        }

        protected void DownloadAll(CancellationToken cancellationToken, float share)
        {
            long total = Packages.Sum(p => p.Size), before = 0;
            for (int i = 0; i < Packages.Count; i++)
            {
                var package = Packages[i];
                Report(ProgressStage.Download, package.Name, 0f, share * i / Packages.Count, i + 1, Packages.Count);
                var localPath = LocalPath(package);
                if (!(File.Exists(localPath) && HashMatches(package, localPath)))
                {
                    var baseLocation = string.IsNullOrEmpty(package.BaseLocation) && _CatalogLocation != null
                        ? new Uri(_CatalogLocation, ".")
                        : new Uri(package.BaseLocation);
                    var source = new Uri(baseLocation, package.Path.Replace('\\', '/'));
                    if (!RemoteFile.Download(ApplicationName, source, localPath, ProxyInfo, cancellationToken,
                            (done, size) => ReportBytes(before + done, total)))
                        throw new RemoteDownloadException($"{source} was not found");
                    if (!HashMatches(package, localPath))
                    {
                        File.Delete(localPath);
                        throw new InvalidDataException($"The download of {package.Name} does not match its hash");
                    }
                }
                before += package.Size;
                Logger.ActivityNormal(ApplicationName, $"Downloaded {package}");
            }
        }

        private static bool HashMatches(TorritixUpdatePackageInfo package, string path)
        {
            if (string.IsNullOrEmpty(package.HashMD5))
                return true;
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty)
                    .Equals(package.HashMD5, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Runs a package's installer silently; exit code 0 is installed, 2 is installed pending a
        /// reboot, anything else (or an installer that cannot run here) is a failure.
        /// </summary>
        protected static int RunInstaller(string path, string arguments, CancellationToken cancellationToken)
        {
            using (var process = Process.Start(new ProcessStartInfo(path, arguments) { UseShellExecute = false, CreateNoWindow = true }))
            {
                while (!process.WaitForExit(200))
                    cancellationToken.ThrowIfCancellationRequested();
                return process.ExitCode;
            }
        }

        protected ApplyOperationResult Install(IEnumerable<TorritixUpdatePackageInfo> packages, CancellationToken cancellationToken)
        {
            var result = new ApplyOperationResult { IsRebootRequired = false };
            var list = packages.ToList();
            for (int i = 0; i < list.Count; i++)
            {
                var package = list[i];
                Report(ProgressStage.Apply, package.Name, (float) i / list.Count, 0.5f + 0.5f * i / list.Count, i + 1, list.Count);
                Updates.AbortIfCanceled(ApplicationName, cancellationToken);
                try
                {
                    var code = RunInstaller(LocalPath(package), "/s", cancellationToken);
                    if (code != 0 && code != 2)
                        throw new InvalidOperationException($"the installer ended with code {code}");
                    ScanInventory.RecordInstalled(package);
                    result.Installed.Add(package);
                    Logger.ActivityNormal(ApplicationName, ActivityLog.UpdateInstalledMessage + package);
                    if (code == 2 || package.RebootRequired)
                    {
                        result.IsRebootRequired = true;
                        PersistentPendingInstallUpdate.Add(new[] { package });
                    }
                }
                catch (Exception e) when (!(e is OperationCanceledException))
                {
                    result.Failed.Add(package);
                    result.Error = $"{package.Name} was not installed: {e.Message}";
                    Logger.ActivityNormal(ApplicationName, result.Error);
                }
            }
            return result;
        }
    }

    /// <summary>Downloads and installs the given updates.</summary>
    public sealed class ApplyUpdateOperation : DownloadOperation
    {
        private readonly bool _RebootConsent;

        public ApplyUpdateOperation(ApplicationInfo applicationInfo, List<TorritixUpdatePackageInfo> packages,
            PluginManager pluginManager, bool rebootConsent, ProxyInfo proxyInfo, Dictionary<string, object> extendedParameters)
            : base(applicationInfo, packages, proxyInfo)
        {
            _RebootConsent = rebootConsent;
        }

        protected override OperationResult Execute(CancellationToken cancellationToken)
        {
            DownloadAll(cancellationToken, 0.5f);
            return Install(Packages, cancellationToken);
        }
    }

    /// <summary>Installs the updates of ISV devices and locks those components against further updates.</summary>
    public sealed class ApplyIsvUpdateOperation : DownloadOperation
    {
        private readonly List<IsvDevice> _Devices;

        public ApplyIsvUpdateOperation(ApplicationInfo applicationInfo, List<IsvDevice> devices, ProxyInfo proxyInfo)
            : base(applicationInfo, (devices ?? new List<IsvDevice>()).Where(d => d.Package != null).Select(d => d.Package).ToList(), proxyInfo)
        {
            _Devices = devices ?? new List<IsvDevice>();
        }

        protected override OperationResult Execute(CancellationToken cancellationToken)
        {
            DownloadAll(cancellationToken, 0.5f);
            var result = Install(Packages, cancellationToken);
            foreach (var device in _Devices)
                IgnoreList.AddIsvLock(new ISVComponent { Id = device.Package?.PackageId ?? device.Id, Description = device.Description });
            return result;
        }
    }

    /// <summary>
    /// Driver restore: fetches a restore set (a cabinet of driver packages) and installs each
    /// driver it holds.
    /// </summary>
    public sealed class AdrOperation : DownloadOperation
    {
        private readonly Uri _CabFilePath;

        public AdrOperation(ApplicationInfo applicationInfo, bool rebootConsent, ProxyInfo proxyInfo, Uri cabFilePath)
            : this(applicationInfo, rebootConsent, null, proxyInfo, cabFilePath) { }

        public AdrOperation(ApplicationInfo applicationInfo, bool rebootConsent, Dictionary<string, object> extendedParameters,
            ProxyInfo proxyInfo, Uri cabFilePath)
            : base(applicationInfo, null, proxyInfo)
        {
            _CabFilePath = cabFilePath;
        }

        protected override OperationResult Execute(CancellationToken cancellationToken)
        {
            if (_CabFilePath == null)
                return new ApplyOperationResult { Error = "No driver restore set was given" };
            Report(ProgressStage.Download, _CabFilePath.ToString(), 0f, 0.1f);
            var cab = Path.Combine(DownloadFolder, "DriverRestore.cab");
            if (!RemoteFile.Download(ApplicationName, _CabFilePath, cab, ProxyInfo, cancellationToken))
                return new ApplyOperationResult { Error = $"The driver restore set {_CabFilePath} was not found" };
            var installer = Path.Combine(DownloadFolder, "DriverRestore.exe");
            if (!RemoteFile.ExtractSingleFileFromCab(cab, installer))
                return new ApplyOperationResult { Error = "The driver restore set could not be extracted" };
            Report(ProgressStage.Apply, "Driver restore", 0f, 0.5f);
            try
            {
                var code = RunInstaller(installer, "/s", cancellationToken);
                Logger.ActivityNormal(ApplicationName, $"Driver restore ended with code {code}");
                return new ApplyOperationResult { IsRebootRequired = code == 2, Error = code == 0 || code == 2 ? null : $"Driver restore ended with code {code}" };
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                return new ApplyOperationResult { Error = $"Driver restore could not run: {e.Message}" };
            }
        }
    }
}
