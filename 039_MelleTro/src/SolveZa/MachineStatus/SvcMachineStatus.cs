using SolveZa.Common;
using SolveZa.DiagnosisService;
using SolveZa.Interface;
using SolveZa.Manager;
using SolveZa.UpdateService;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace SolveZa.MachineStatus
{
    /// <summary>
    /// Machine status: "Diagnosis" answers DiagnosisManager.GetServiceStatus(), "Update" the update
    /// service's UpdateServiceStatus. GET, no token.
    /// </summary>
    public class SvcMachineStatus : ISupportService
    {
        private Dictionary<string, ISupportCommand> commands = new Dictionary<string, ISupportCommand>();

        private const string className = nameof(SvcMachineStatus);
        private static Lazy<SvcMachineStatus> lazyInstance = new Lazy<SvcMachineStatus>();
        public static SvcMachineStatus Instance => lazyInstance.Value;

        public SvcMachineStatus()
        {
            try
            {
                commands.Add("Diagnosis", new CmdStatus(() => DiagnosisManager.Instance.GetServiceStatus().ToString()));
                commands.Add("Update", new CmdStatus(() => LiveUpdateManager.Instance.GetServiceStatus().ToString()));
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

        public bool TokenVerified(bool isDev, string signature, string expires, string commandName, out SignatureErrorCode signatureErrorCode) =>
            SvcDiagnosis.Instance.TokenVerified(isDev, signature, expires, commandName, out signatureErrorCode);

        private class CmdStatus : ISupportCommand
        {
            private readonly Func<string> status;
            public CmdStatus(Func<string> status) { this.status = status; }
            public string ValidMethod => HttpMethod.Get.Method;
            public bool RequiresToken => false;
            public void RunCommand(HttpListenerRequest request, out JObject resultJObject)
            {
                resultJObject = new JObject { ["Status"] = status() };
            }
        }
    }
}
