using SolveZa.Manager;
using SolveZa.UpdateService.Models;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static SolveZa.Manager.RpcCmdRequestManager;

namespace SolveZa.UpdateService
{
    /// <summary>
    /// Scan, install and reboot through the live-update service. Every command runs under
    /// semaphoreUpdateServiceRequest (taken by the Cmd* classes) and writes its outcome into "Result".
    /// </summary>
    public class LiveUpdateManager
    {
        private const string className = nameof(LiveUpdateManager);
        private static Lazy<LiveUpdateManager> lazyInstance = new Lazy<LiveUpdateManager>();
        public static LiveUpdateManager Instance => lazyInstance.Value;

        public readonly SemaphoreSlim semaphoreUpdateServiceRequest = new SemaphoreSlim(1, 1);
        public readonly TimeSpan RequestTimeOut = TimeSpan.FromSeconds(2);

        private RpcCmdRequestManager Rpc => RpcCmdRequestManager.Instance;
        private bool installRequested;

        /// <summary>Whether the service installs the updates it finds by itself.</summary>
        public Task<bool> GetAutoInstall() => Task.Run(() => Rpc.Request(RpcCmd.GetAutoInstall) == 1);

        /// <summary>Scan state as the service reports it; a failed query reports the service missing.</summary>
        public ScanStatus GetScanStatus()
        {
            uint? state = Rpc.Request(RpcCmd.GetScanState);
            return state == null ? ScanStatus.FAILED_SERVICENOTFOUND : (ScanStatus)state.Value;
        }

        /// <summary>Availability of the update service, checked in the order RequestManager uses.</summary>
        public UpdateServiceStatus GetServiceStatus()
        {
            var versions = ServiceVersionManager.Instance;
            versions.GetCurrentVersion();
            if (versions.MajorVersion == 0) return UpdateServiceStatus.SERVICENOTAVAILABLE;
            if (versions.Is_ASCI_NotFound()) return UpdateServiceStatus.ASCINOTFOUND;
            if (versions.Is_ASCI_NeedUpdate()) return UpdateServiceStatus.SERVICENEEDUPDATE;
            if (!Rpc.IsCdnEnable()) return UpdateServiceStatus.NOTSUPPORT;
            return UpdateServiceStatus.AVAILABLE;
        }

        public int GetUpdateCount() => (int)(Rpc.Request(RpcCmd.GetUpdateCount) ?? 0);

        /// <summary>Body {website, domain}; domain is CN or Global.</summary>
        public void StartScan(HttpListenerRequest request, ref JObject resultJObject)
        {
            StartScanCmdResult result;
            JObject body = ReadBody(request);
            string website = (string)body?[nameof(StartScanParams.website)];
            string domain = (string)body?[nameof(StartScanParams.domain)];
            if (string.IsNullOrWhiteSpace(website) || !Enum.IsDefined(typeof(StartScanDomainParams), domain ?? ""))
                result = StartScanCmdResult.REJECT_INVALIDREQUEST;
            else if (GetScanStatus() == ScanStatus.SCANNING)
                result = StartScanCmdResult.REJECT_SCANNING;
            else if (Rpc.Client.IsUpdating())
                result = StartScanCmdResult.REJECT_INSTALLING;
            else if (Rpc.Client.CheckIfRebootFileExist())
                result = StartScanCmdResult.REJECT_NEEDREBOOT;
            else
            {
                installRequested = false;
                result = Rpc.Request(RpcCmd.StartScan, domain) == null ? StartScanCmdResult.REJECT_INVALIDREQUEST : StartScanCmdResult.SUCCESS;
            }
            resultJObject["Result"] = result.ToString();
        }

        public void GetScanResult(HttpListenerRequest request, ref JObject resultJObject)
        {
            ScanStatus status = GetScanStatus();
            resultJObject["ScanStatus"] = status.ToString();
            if (status == ScanStatus.SCANCOMPLETE)
            {
                resultJObject["UpdateCount"] = GetUpdateCount();
                resultJObject["LastCheckTime"] = Rpc.Client.GetLastCheckTime();
            }
        }

        public void StartInstall(HttpListenerRequest request, ref JObject resultJObject)
        {
            StartInstallCmdResult result;
            ScanStatus scan = GetScanStatus();
            if (scan == ScanStatus.SCANNING)
                result = StartInstallCmdResult.REJECT_SCANNING;
            else if (scan != ScanStatus.SCANCOMPLETE)
                result = StartInstallCmdResult.REJECT_NOSCANDATA;
            else if (Rpc.Client.IsUpdating())
                result = StartInstallCmdResult.REJECT_INSTALLING;
            else
            {
                uint rc = Rpc.Client.KeepUpdate();
                installRequested = (rc & (uint)DEF_ERROR.SUCCESS) != 0;
                result = installRequested ? StartInstallCmdResult.SUCCESS : StartInstallCmdResult.REJECT_INVALIDREQUEST;
            }
            resultJObject["Result"] = result.ToString();
        }

        public void GetInstallResult(HttpListenerRequest request, ref JObject resultJObject)
        {
            InstallStatus status = InstallStatus.NOTFOUND;
            uint? state = installRequested ? Rpc.Request(RpcCmd.GetInstallState) : null;
            if (state != null && Enum.IsDefined(typeof(DEF_RESULT_STATE), (int)state.Value))
            {
                // DEF_RESULT_STATE and InstallStatus differ in numbers: map by name.
                string name = ((DEF_RESULT_STATE)state.Value).ToString();
                status = name == nameof(DEF_RESULT_STATE.FAILED) ? InstallStatus.FAIL : (InstallStatus)Enum.Parse(typeof(InstallStatus), name);
            }
            resultJObject["InstallStatus"] = status.ToString();
        }

        public void StartReboot(HttpListenerRequest request, ref JObject resultJObject)
        {
            StartRebootCmdResult result;
            if (Rpc.Client.IsUpdating())
                result = StartRebootCmdResult.REJECT_INSTALLING;
            else if (!Rpc.Client.CheckIfRebootFileExist())
                result = StartRebootCmdResult.REJECT_NONEED;
            else
            {
                Rpc.Client.RebootSystem();
                result = StartRebootCmdResult.SUCCESS;
            }
            resultJObject["Result"] = result.ToString();
        }

        private static JObject ReadBody(HttpListenerRequest request)
        {
            try
            {
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    string text = reader.ReadToEnd();
                    return string.IsNullOrWhiteSpace(text) ? null : JObject.Parse(text);
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message);
                return null;
            }
        }
    }

    /// <summary>
    /// Update counts for the diagnosis driver item: a fresh scan ("essential" updates for the site's
    /// domain) and the result of the last scan ("latest").
    /// </summary>
    public static class UpdateHelper
    {
        public static readonly TimeSpan ScanTimeOut = TimeSpan.FromSeconds(60);

        /// <summary>Scans and waits for the count; -1 when the scan cannot run or does not finish.</summary>
        public static int GetLiveUpdateInfo(string website, string domain)
        {
            var rpc = RpcCmdRequestManager.Instance;
            if (!Enum.IsDefined(typeof(StartScanDomainParams), domain ?? "")) domain = nameof(StartScanDomainParams.Global);
            if (LiveUpdateManager.Instance.GetScanStatus() != ScanStatus.SCANNING && rpc.Request(RpcCmd.StartScan, domain) == null)
                return -1;
            DateTime until = DateTime.UtcNow + ScanTimeOut;
            while (DateTime.UtcNow < until)
            {
                ScanStatus s = LiveUpdateManager.Instance.GetScanStatus();
                if (s == ScanStatus.SCANCOMPLETE) return LiveUpdateManager.Instance.GetUpdateCount();
                if (s != ScanStatus.SCANNING) return -1;
                Thread.Sleep(200);
            }
            return -1;
        }

        /// <summary>Count from the last finished scan; -1 when there is none.</summary>
        public static int GetLatestInfo() =>
            LiveUpdateManager.Instance.GetScanStatus() == ScanStatus.SCANCOMPLETE ? LiveUpdateManager.Instance.GetUpdateCount() : -1;
    }
}
