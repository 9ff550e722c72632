using FensaBex;
using System;
using System.Text;

namespace SolveZa.Manager
{
    /// <summary>
    /// Command requests to the live-update service through the RPC client (045). Each command
    /// answers with a status (0 = done) and a number in the out value.
    /// </summary>
    public class RpcCmdRequestManager
    {
        private const string className = nameof(RpcCmdRequestManager);
        private static Lazy<RpcCmdRequestManager> lazyInstance = new Lazy<RpcCmdRequestManager>();
        public static RpcCmdRequestManager Instance => lazyInstance.Value;

        public enum RpcCmd : long
        {
            IsCdnEnable = 1,
            GetAutoInstall = 2,
            GetServiceVersion = 3,
            GetAsciVersion = 4,
            GetScanState = 5,
            GetUpdateCount = 6,
            GetInstallState = 7,
            StartScan = 8
        }

        internal readonly ALU_RPCClientRT Client = new ALU_RPCClientRT();
        private long ticket;

        /// <summary>Sends one command; returns the out value, or null when the service did not answer 0.</summary>
        public uint? Request(RpcCmd cmd, string parameter = null)
        {
            try
            {
                uint outValue = 0;
                byte[] param = parameter == null ? null : Encoding.UTF8.GetBytes(parameter);
                long status = Client.RpcCmdRequest(System.Threading.Interlocked.Increment(ref ticket), (long)cmd, ref outValue, null, param);
                if (status == 0) return outValue;
                LogManager.WriteLine(className, $"[{cmd}] status [{status}]");
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
            return null;
        }

        public bool IsCdnEnable() => Request(RpcCmd.IsCdnEnable) == 1;

        /// <summary>A version as the service packs it: major in the top byte, minor in the next, build below.</summary>
        public static Version UnpackVersion(uint? packed) =>
            packed == null || packed == 0 ? null : new Version((int)(packed >> 24), (int)((packed >> 16) & 0xFF), (int)(packed & 0xFFFF));
    }

    /// <summary>
    /// Versions of the live-update service and of the ASCI component it needs.
    /// </summary>
    public class ServiceVersionManager
    {
        private static Lazy<ServiceVersionManager> lazyInstance = new Lazy<ServiceVersionManager>();
        public static ServiceVersionManager Instance => lazyInstance.Value;

        /// <summary>Oldest ASCI that the update and diagnosis commands work with.</summary>
        public static readonly Version MinAsciVersion = new Version(3, 0, 0);

        public Version CurrentVersion { get; private set; }
        public Version AsciVersion { get; private set; }
        /// <summary>0 when the service did not answer.</summary>
        public int MajorVersion => CurrentVersion?.Major ?? 0;

        /// <summary>Reads both versions again from the service.</summary>
        public Version GetCurrentVersion()
        {
            CurrentVersion = RpcCmdRequestManager.UnpackVersion(RpcCmdRequestManager.Instance.Request(RpcCmdRequestManager.RpcCmd.GetServiceVersion));
            AsciVersion = RpcCmdRequestManager.UnpackVersion(RpcCmdRequestManager.Instance.Request(RpcCmdRequestManager.RpcCmd.GetAsciVersion));
            return CurrentVersion;
        }

        public bool Is_ASCI_NotFound() => AsciVersion == null;

        public bool Is_ASCI_NeedUpdate() => AsciVersion != null && AsciVersion < MinAsciVersion;
    }
}
