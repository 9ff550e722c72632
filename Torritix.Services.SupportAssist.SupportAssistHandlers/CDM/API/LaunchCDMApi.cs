using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine.WorkFlowSession;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API
{
    /// <summary>
    /// Starts the CDM (041's CdmLauncher.exe).
    /// </summary>
    public interface ILaunchCDMApi
    {
        bool Launch();
    }

    /// <summary>
    /// The CDM gets its launch arguments: locale, the agent's certificate (which it pins), the agent's web socket,
    /// the CDM session's signature, a fifth value (not read by the CDM) and the launch flag.
    /// </summary>
    public class LaunchCDMApi : ILaunchCDMApi
    {
        [Dependency]
        public IServiceWindowLauncher ServiceWindowLauncher { get; set; }

        [Dependency]
        public IWorkflowSessionManager SessionManager { get; set; }

        /// <summary>Folder of CdmLauncher.exe: appSetting "CdmDirectory", else SupportAssist\Client\CDM under the common application data.</summary>
        public string CdmDirectory { get; set; } = ConfigurationManager.AppSettings["CdmDirectory"]
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist", "Client", "CDM");

        /// <summary>Device launch (the CDM then checks the signatures of its DLLs and of its caller): appSetting "CdmDeviceLaunch", default true.</summary>
        public bool DeviceLaunch { get; set; } = !"false".Equals(ConfigurationManager.AppSettings["CdmDeviceLaunch"], StringComparison.OrdinalIgnoreCase);

        public bool Launch()
        {
            string arguments = string.Join(" ", "\"" + CultureInfo.CurrentUICulture.Name + "\"", "\"" + CertificateUtility.GetCertificate() + "\"",
                "127.0.0.1:" + ApplicationConstant.WebSocketPort, SessionManager.GetSessionSignature(ClientSource.CDM), "0", DeviceLaunch ? "true" : "false");
            return ServiceWindowLauncher.StartProcess(CdmDirectory, "CdmLauncher.exe", arguments);
        }
    }
}
