/*
 * OWIN middleware that writes troubleshoot HTML and script files beside the executing assembly
 * before the request continues down the pipeline. A request for the troubleshoot root or index
 * page resets state, fills the system information template from device data, writes the language
 * script and arms remote command processing. The first scan status request after that runs the
 * remote commands and writes the status page. Later requests only refresh the page from the
 * session run status, until a status outside the three in-progress values arrives. The two bool
 * fields carry this sequence across requests handled by the same instance.
 */
using Torritix.Services.SupportAssist.SupportAssistInfrastructure.RemoteCommandExecution;
using Torritix.Services.SupportAssist.UtilityFiles;
using Microsoft.Owin;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistWebServer
{

    /// <summary>
    /// Katana Middle ware for Implement WebServer functionalities.
    /// </summary>
    public class KatanaMiddleware : Microsoft.Owin.OwinMiddleware
    {
        #region Constructor
        /// <summary>
        /// Paths relative to the assembly directory: each "Template" file is read and never
        /// written, and its matching page or script file is regenerated from it.
        /// </summary>
        private const string TroubleshootPageUrl = @"/App/Troubleshoot/";
        private const string TroubleshootIndexPageUrl = @"/App/Troubleshoot/index.html";
        private const string TroubleshootScanStatusPageUrl = @"/App/Troubleshoot/Home/View/ScanStatus.html";
        private const string TroubleshootScanStatusTemplateUrl = @"/App/Troubleshoot/Home/View/ScanStatusTemplate.html";
        private const string TroubleshootSystemInfoTemplateUrl = @"/App/Troubleshoot/Home/View/systeminformationTemplate.html";
        private const string TroubleshootSystemInfoPageUrl = @"/App/Troubleshoot/Home/View/systeminformation.html";
        private const string TroubleshootLanguageTemplateUrl = @"/App/Troubleshoot/fetchLanguageTemplate.js";
        private const string TroubleshootLanguageUrl = @"/App/Troubleshoot/fetchLanguage.js";
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(KatanaMiddleware), "");
        /// <summary>
        /// Resolved again from the Unity container before each use, so it always holds the instance
        /// from the latest resolve.
        /// </summary>
        private ISupportAssistRemoteCommandProcessor supportAssistRemoteCommandProcessor;
        /// <summary>
        /// Initializes a new instance of the <see cref="KatanaMiddleware"/> class.
        /// </summary>
        /// <param name="next">The next middleware object</param>
        public KatanaMiddleware(Microsoft.Owin.OwinMiddleware next)
            : base(next)
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Set by an index request and cleared by the first scan status request, so remote commands
        /// run once per index load.
        /// </summary>
        private bool isProcessSupportAssistTechDirectRemoteCommands = false;
        /// <summary>
        /// Once true, scan status requests skip all regeneration and the last written page is left
        /// as it is, until the next index request resets this flag.
        /// </summary>
        private bool isFinalStatusReceived = false;

        /// <summary>
        /// The final middle ware step
        /// </summary>
        /// <param name="context">The request context</param>
        /// <returns>True if the current request is processed successfully</returns>
        public override async Task Invoke(IOwinContext context)
        {
            // Any exception is logged and swallowed; if it is thrown before Next.Invoke, the
            // request is not passed on to the next middleware.
            try
            {

                // Both paths are lowercased, so "/app/troubleshoot/INDEX.HTML" matches just like
                // the exact constant.
                if (context.Request.Uri.LocalPath.ToLower().Equals(TroubleshootIndexPageUrl.ToLower())
                    || context.Request.Uri.LocalPath.ToLower().Equals(TroubleshootPageUrl.ToLower()))
                {
                    // Removes stale generated pages first, so neither page from an earlier session
                    // survives if regeneration fails.
                    DeletePreviouslyCreatedRemoteScanHtmlFiles();
                    isFinalStatusReceived = false;
                    CreateDeviceInformationFile(context);
                    // Armed only after the device page is written, so the next scan status request
                    // runs the remote commands.
                    isProcessSupportAssistTechDirectRemoteCommands = true;
                }

                // A scan status request without a prior index request finds the flag false and
                // takes the run status branch instead.
                if (context.Request.Uri.LocalPath.ToLower().Equals(TroubleshootScanStatusPageUrl.ToLower())
                    && !isFinalStatusReceived)
                {
                    Logger.Debug(string.Format("Process Support Assist TechDirect Command: {0}", isProcessSupportAssistTechDirectRemoteCommands));
                    // Process SupportAssist TechDirectRemoteCommands for first request only,
                    // auto refresh requests only update the run status
                    if (isProcessSupportAssistTechDirectRemoteCommands)
                    {
                        // Runs the remote commands and writes the first status page, which may
                        // already set isFinalStatusReceived.
                        CreateScanStatusFile(context);
                        isProcessSupportAssistTechDirectRemoteCommands = false;

                    }
                    else
                    {
                        // Handles refresh requests. The request's own LocalPath becomes the output
                        // file path, so the page is rewritten where it is served from.
                        UpdateActiveTroubleshootSessionRunStatus(context.Request.Uri.LocalPath.ToString());
                    }
                }
                // Runs after the files are written, so later middleware sees the regenerated
                // content for this same request.
                await Next.Invoke(context);
            }
            catch (Exception exception)
            {
                Logger.Error("Exception while getting Active troubleshoot data", exception);
            }
        }

        /// <summary>
        /// Pairs a template placeholder token with the text that replaces it.
        /// </summary>
        private class HtmlElement
        {
            public string AttributeName;
            public string AttributeValue;
        }

        private void CreateDeviceInformationFile(IOwinContext context)
        {
            try
            {
                // Reads the template fresh on every call, so earlier substitutions never leak into
                // a new page.
                string content = File.ReadAllText(GetExecutionFilePath(TroubleshootSystemInfoTemplateUrl));
                supportAssistRemoteCommandProcessor = SupportAssistWebServerUnityResolver.UnityContainer.Resolve<ISupportAssistRemoteCommandProcessor>();
                DeviceOverviewAndServiceInformation deviceOverviewAndServiceInformation
                    = supportAssistRemoteCommandProcessor.GetDeviceOverviewAndServiceInformation();

                // Each token is replaced by the matching device property; a null property simply
                // removes its token from the output.
                IList<HtmlElement> deviceOverviewAndServiceInformationAttributes = new List<HtmlElement>
                {
                    AddElement("$systemInformation.ServiceTag$",
                        deviceOverviewAndServiceInformation.ServiceTag),
                    AddElement("$systemInformation.DeviceModelType$",
                        deviceOverviewAndServiceInformation.DeviceModelType),
                    AddElement("$systemInformation.ExpressServiceCode$",
                        deviceOverviewAndServiceInformation.ExpressServiceCode),
                    AddElement("$systemInformation.SystemName$",
                        deviceOverviewAndServiceInformation.SystemName),
                    AddElement("$systemInformation.OperatingSystem$",
                        deviceOverviewAndServiceInformation.OperatingSystem),
                    AddElement("$systemInformation.BiosVersion$",
                        deviceOverviewAndServiceInformation.BiosVersion),
                    AddElement("$systemInformation.Entitlement$",
                        deviceOverviewAndServiceInformation.Entitlement),
                    AddElement("$systemInformation.WarrantyExpiration$",
                        deviceOverviewAndServiceInformation.WarrantyExpiration),
                    AddElement("$systemInformation.SupportAssistVersion$",
                        deviceOverviewAndServiceInformation.SupportAssistVersion),
                     AddElement("$systemInformation.SystemImageSrc$",
                        deviceOverviewAndServiceInformation.SystemImageSrc)
                    };
                // Writes the filled page to systeminformation.html, replacing any earlier copy.
                ReplaceHtmlElement(deviceOverviewAndServiceInformationAttributes, content, TroubleshootSystemInfoPageUrl);
                 // Done after the page write; a failure here is caught by the outer handler and
                 // logged as a device information error.
                 UpdateSupportAssistLanguage(deviceOverviewAndServiceInformation.OperatingSystemLanguage);
            }
            catch (Exception exception)
            {
                Logger.Error("Exception while getting Active troubleshoot Device information", exception);
            }
        }

        /// <summary>
        /// Applies the pairs in list order with String.Replace, so every occurrence of each token
        /// is replaced. A null value removes the token, and the result is passed to
        /// CreateDataFileFromTemplate.
        /// </summary>
        private void ReplaceHtmlElement(IList<HtmlElement> attributes, string content, string fileUrl)
        {
            foreach (var attribute in attributes)
            {
                content = content.Replace(attribute.AttributeName, attribute.AttributeValue);
            }
            CreateDataFileFromTemplate(content, fileUrl);
        }

        private string GetExecutionFilePath(string fileUrl)
        {
            // Plain concatenation without a separator: directory D and
            // "/App/Troubleshoot/index.html" give "D/App/Troubleshoot/index.html". The URL's
            // leading slash supplies the separator.
            string executionFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + fileUrl;
            return executionFilePath;
        }

        private void UpdateSupportAssistLanguage(string osLanguage)
        {
            string content = File.ReadAllText(GetExecutionFilePath(TroubleshootLanguageTemplateUrl));
            // A null osLanguage removes the token instead of inserting text.
            content = content.Replace("$SUPPOERASSISTLANGUAGE$", osLanguage);
            CreateDataFileFromTemplate(content, TroubleshootLanguageUrl);
        }

        /// <summary>
        /// Deletes any existing file, then writes the new content. Errors are logged and swallowed,
        /// so callers cannot tell whether the write succeeded.
        /// </summary>
        private void CreateDataFileFromTemplate(string content, string fileUri)
        {
            try
            {
                string executionFilePath = GetExecutionFilePath(fileUri);
                if (File.Exists(executionFilePath))
                {
                    File.Delete(executionFilePath);
                }
                File.WriteAllText(executionFilePath, content);
            }
            catch (Exception exception)
            {
                Logger.Error("Exception while writting file from template", exception);
            }
        }

        /// <summary>
        /// Performs the first processing pass: runs the remote commands in Normal mode, writes the
        /// status page, then decides whether polling continues.
        /// </summary>
        private void CreateScanStatusFile(IOwinContext context)
        {
            try
            {
                string content = File.ReadAllText(GetExecutionFilePath(TroubleshootScanStatusTemplateUrl));
                supportAssistRemoteCommandProcessor = SupportAssistWebServerUnityResolver.UnityContainer.Resolve<ISupportAssistRemoteCommandProcessor>();
                RemoteCommandExecutionStatus remoteCommandExecutionStatus =
                    supportAssistRemoteCommandProcessor.ProcessSupportAssistTechDirectRemoteCommands(RemoteCommandExecutionModeEnum.Normal);
                // Writes the status page to the request's path, built from the freshly read
                // template.
                WriteHomePageData(content, remoteCommandExecutionStatus, context.Request.Uri.LocalPath.ToString());
                
                // For the three in-progress statuses, an immediate run status query rewrites the
                // page just written and recomputes isFinalStatusReceived. Any other status ends
                // processing right away.
                if (remoteCommandExecutionStatus == RemoteCommandExecutionStatus.RemoteCommandQueryInProgress ||
                   remoteCommandExecutionStatus == RemoteCommandExecutionStatus.RemoteCommandExecutionInProgress ||
                   remoteCommandExecutionStatus == RemoteCommandExecutionStatus.CheckForUpdatesInprogress)
                {
                    UpdateActiveTroubleshootSessionRunStatus(context.Request.Uri.LocalPath.ToString());
                }
                else
                {
                    isFinalStatusReceived = true;
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Exception while running Process SupportAssist TechDirect RemoteCommands", exception);
            }
        }

        /// <summary>
        /// isAcPowerSupplyRequired is lowercased, so a caller passing "True" yields "true" in the
        /// page.
        /// </summary>
        private void WriteHomePageData(string content, RemoteCommandExecutionStatus remoteCmdExecutionStatus, string fileUri, string isAcPowerSupplyRequired = "false")
        {
            
            // In-progress statuses; a status in this list makes the NOTINPROGRESS token "false".
            IList<RemoteCommandExecutionStatus> noUpdatesFoundStatuses = new List<RemoteCommandExecutionStatus>
                {
                    RemoteCommandExecutionStatus.RemoteCommandQueryInProgress,
                    RemoteCommandExecutionStatus.RemoteCommandExecutionInProgress,
                    RemoteCommandExecutionStatus.CheckForUpdatesInprogress
                };
            // Statuses for which the SHOWICON token is "true".
            IList<RemoteCommandExecutionStatus> active = new List<RemoteCommandExecutionStatus>
                {
                    RemoteCommandExecutionStatus.RemoteCommandExecutionCompletedSuccessfully,
                    RemoteCommandExecutionStatus.DriverInstallationRestartRequired,
                    RemoteCommandExecutionStatus.TroubleshootSessionAlreadyRunning                    
                };
            // Every token gets a "true"/"false" string, except the status name, which is
            // uppercased. Example: TroubleshootSessionAlreadyRunning gives NOTINPROGRESS "true",
            // SHOWICON "true", ALREADYRUNNING "true" and "TROUBLESHOOTSESSIONALREADYRUNNING";
            // CheckForUpdatesInprogress gives NOTINPROGRESS "false" and SHOWICON "false".
            IList<HtmlElement> scanStatusElements = new List<HtmlElement>
                {
                    AddElement("$ACTIVETROUBLESHOOTCHECKFORUPDATESINPROGRESS$",remoteCmdExecutionStatus==RemoteCommandExecutionStatus.CheckForUpdatesInprogress?"true":"false"),
                    AddElement("$ACTIVEREMOTECOMMANDQUERYINPROGRESS$",remoteCmdExecutionStatus==RemoteCommandExecutionStatus.RemoteCommandQueryInProgress?"true":"false"),
                    AddElement("$ACTIVEREMOTECOMMANDEXECUTIONINPROGRESS$",remoteCmdExecutionStatus==RemoteCommandExecutionStatus.RemoteCommandExecutionInProgress?"true":"false"),
                    AddElement("$ACTIVEREMOTECOMMANDNOTINPROGRESS$",noUpdatesFoundStatuses.Contains(remoteCmdExecutionStatus)?"false":"true"),
                    AddElement("$ACTIVEREMOTECOMMANDSHOWICON$",active.Contains(remoteCmdExecutionStatus)?"true":"false"),
                    AddElement("$RemoteCommandExecutionStatus$",remoteCmdExecutionStatus.ToString().ToUpper()),
                    AddElement("$ACTIVEREMOTECOMMANDEXECUTIONCOMPLETEDSUCCESSFULLY$",remoteCmdExecutionStatus==RemoteCommandExecutionStatus.RemoteCommandExecutionCompletedSuccessfully?"true":"false"),
                    AddElement("$ACTIVETROUBLESHOOTSESSIONALREADYRUNNING$",remoteCmdExecutionStatus==RemoteCommandExecutionStatus.TroubleshootSessionAlreadyRunning?"true":"false"),
                    AddElement("$ACTIVEDRIVERINSTALLATIONRESTARTREQUIRED$",remoteCmdExecutionStatus==RemoteCommandExecutionStatus.DriverInstallationRestartRequired?"true":"false"),
                    AddElement("$IsAcPowerSupplyRequired$",isAcPowerSupplyRequired.ToLower())                    
                };
            // Writes to fileUri, which callers set to the scan status page's request path.
            ReplaceHtmlElement(scanStatusElements, content, fileUri);
        }

        private HtmlElement AddElement(string attributeName, string attributeValue)
        {
            return new HtmlElement { AttributeName = attributeName, AttributeValue = attributeValue };
        }
        /// <summary>
        /// Polling step: reads the current session status, rewrites the status page, then sets
        /// isFinalStatusReceived from the same in-progress list used in WriteHomePageData.
        /// </summary>
        private void UpdateActiveTroubleshootSessionRunStatus(string fileUri)
        {
            try
            {
                supportAssistRemoteCommandProcessor = SupportAssistWebServerUnityResolver.UnityContainer.Resolve<ISupportAssistRemoteCommandProcessor>();
                ActiveTroubleshootSessionStatus activeTroubleshootSessionStatus
                    = supportAssistRemoteCommandProcessor.GetActiveTroubleshootSessionRunStatus();
                RemoteCommandExecutionStatus remoteCommandExecutionStatus;
                // The TryParse result is ignored; if the string does not parse, the status stays
                // at the enum's zero value. That value then drives both the page and the
                // final-status decision.
                Enum.TryParse(activeTroubleshootSessionStatus.RemoteCommandExecutionStatus, out remoteCommandExecutionStatus);
                
                string content = File.ReadAllText(GetExecutionFilePath(TroubleshootScanStatusTemplateUrl));
                // Unlike CreateScanStatusFile, this path passes the session's AC power flag to the
                // page.
                WriteHomePageData(content, remoteCommandExecutionStatus, fileUri, activeTroubleshootSessionStatus.IsAcPowerSupplyRequired.ToString());
                IList<RemoteCommandExecutionStatus> noUpdatesFoundStatuses = new List<RemoteCommandExecutionStatus>
                {
                    RemoteCommandExecutionStatus.RemoteCommandQueryInProgress,
                    RemoteCommandExecutionStatus.RemoteCommandExecutionInProgress,
                    RemoteCommandExecutionStatus.CheckForUpdatesInprogress
                };
                // Any status outside the three in-progress values, including one from a failed
                // parse, stops further refreshes.
                isFinalStatusReceived = !noUpdatesFoundStatuses.Contains(remoteCommandExecutionStatus);
            }
            catch (Exception exception)
            {
                Logger.Error("Exception while getting ActiveTroubleshootSessionRunStatus", exception);
            }
        }

        /// <summary>
        /// Deletes only the two generated pages. The language script and the templates stay in
        /// place; the script is overwritten on the next device information write.
        /// </summary>
        private void DeletePreviouslyCreatedRemoteScanHtmlFiles()
        {
            try
            {
                string systeminfofile = GetExecutionFilePath(TroubleshootSystemInfoPageUrl);
                if (File.Exists(systeminfofile))
                {
                    File.Delete(systeminfofile);
                }
                string file = GetExecutionFilePath(TroubleshootScanStatusPageUrl);
                if (File.Exists(file))
                {
                    File.Delete(file);
                }

            }
            catch (Exception exception)
            {
                Logger.Error("Exception occurred at DeletePreviousRemoteScanHtmlFiles", exception);
            }
        }
        #endregion
    }
}
