using SolveZa.Common;
using SolveZa.DiagnosisService;
using SolveZa.Interface;
using SolveZa.Manager;
using System;
using System.Collections.Generic;

namespace SolveZa.UpdateService
{
    public class SvcUpdate : ISupportService
    {
        private Dictionary<string, ISupportCommand> commands = new Dictionary<string, ISupportCommand>();

        private const string className = nameof(SvcUpdate);
        private static Lazy<SvcUpdate> lazyInstance = new Lazy<SvcUpdate>();
        public static SvcUpdate Instance => lazyInstance.Value;

        public SvcUpdate()
        {
            try
            {
                commands.Add("StartScan", new CmdStartScan());
                commands.Add("GetScanResult", new CmdGetScanResult());
                commands.Add("StartInstall", new CmdStartInstall());
                commands.Add("GetInstallResult", new CmdGetInstallResult());
                commands.Add("StartReboot", new CmdStartReboot());
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }

        public ISupportCommand GetCommand(string commandName)
        {
            ISupportCommand value;
            return commands.TryGetValue(commandName, out value) ? value : null;
        }

        /// <summary>The same web token as the diagnosis commands (expiry window, then the service's verification).</summary>
        public bool TokenVerified(bool isDev, string signature, string expires, string commandName, out SignatureErrorCode signatureErrorCode) =>
            SvcDiagnosis.Instance.TokenVerified(isDev, signature, expires, commandName, out signatureErrorCode);
    }
}
