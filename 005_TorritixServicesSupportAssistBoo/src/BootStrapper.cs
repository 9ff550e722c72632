/*
 * Starts a Windows service agent on a background thread. It sets up the Unity container, clears a
 * converter field and saves mappings. Two stored app settings then decide whether first-start
 * setup runs before the main initialization or upgrade setup runs after it. Stop and
 * session-change calls resolve collaborators from the same static container, so they rely on start
 * having configured it. Incoming messages go to the workflow engine, and if none resolves, an
 * error response is placed on ResponseEventHandler.Response instead.
 */
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.UnityConfig;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Unity;
using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;

namespace Torritix.Services.SupportAssist.Bootstrapper
{
    public class BootStrapper
    {
        private IWorkflowEngineManager _workflowEngineManager;
        private ILogger _logger;
        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();
        /// <summary>
        /// Created on first access and cached in _logger for every later call.
        /// </summary>
        private ILogger Logger
        {
            get
            {
                if (_logger == null)
                {
                    _logger = LogManager.GetLogger(typeof(BootStrapper), "");
                }
                return _logger;
            }
        }
        public void SupportAssistAgentServiceStart()
        {
            // IsBackground means this thread does not keep the process alive, and starting it lets
            // the service start call return at once instead of waiting for initialization.
            Thread BootstrapperThread = new Thread(OnThreadStart)
            {
                IsBackground = true
            };
            BootstrapperThread.Start();
        }
        private void OnThreadStart()
        {
            // Any exception ends the remaining steps and is only logged, so the service stays up
            // with whatever initialization had finished.
            try
            {
                this.Logger.Info("Bootstrapper - Service Initialization Started");
                ApplicationConstant.isBootstrapperLoaded = true;
                // Must run before any Resolve below. InitializeConfiguration swallows its own
                // errors, so a failed configure surfaces later as a resolve exception caught by
                // the outer catch.
                InitializeConfiguration();
                ///Set field value to empty
                DependencyConfig.UnityContainer.Resolve<IKeyCodeConverter>().SetFieldValue(string.Empty);
                var serviceStart = DependencyConfig.UnityContainer.Resolve<IServiceStart>();
                SaveMappings(serviceStart);                
                bool isFirstServiceStart = false;
                bool isUpgrade = false;
                // With IsFirstServiceStart "True" and IsUpgrade "False", first-start setup runs
                // before ServiceStart. With both "True", upgrade setup runs after it. With
                // IsFirstServiceStart "False" or empty, neither runs.
                CheckIfFirstServiceStartAndUpgrade(out isFirstServiceStart, out isUpgrade);
                if (isFirstServiceStart && !isUpgrade)
                {
                    FirstServiceStartConfiguration(DependencyConfig.UnityContainer.Resolve<IFirstServiceConfiguration>());
                }
                // Reached in every case that did not throw, whatever the two flags are.
                ServiceStart(serviceStart);
                if (isFirstServiceStart && isUpgrade)
                {
                    UpgradeServiceStartConfiguration(DependencyConfig.UnityContainer.Resolve<IUpgradeServiceConfiguration>());
                }
                this.Logger.Info("Bootstrapper - Service Initialization Completed");
            }
            catch (Exception ex)
            {
                this.Logger.Error("Exception occured on thread start: " + ex?.ToString());
            }
        }

        private void SaveMappings(IServiceStart ServiceStart)
        {
            ServiceStart.SaveMappings();
        }
        private void ServiceStart(IServiceStart ServiceStart)
        {
            ServiceStart.Initialization();
        }
        private void ServiceStop(IServiceStart ServiceStart)
        {
            ServiceStart.Dispose();
        }
        public void SessionChangeAction(SessionChangeDescription changeDescription)
        {
            this.Logger.Info("Session Change Action Triggered");
            var supportAssistProcessor = DependencyConfig.UnityContainer.Resolve<ISupportAssistProcessor>();
            supportAssistProcessor.OnSessionChange(changeDescription.Reason);
        }
        public void SupportAssistAgentServiceStop()
        {
            this.Logger.Info("SupportAssistAgent Service Stop Initiated");
            // Dispose is called on whatever instance the container returns at stop time.
            ServiceStop(DependencyConfig.UnityContainer.Resolve<IServiceStart>());
        }
        private void FirstServiceStartConfiguration(IFirstServiceConfiguration FirstServiceConfiguration)
        {
            FirstServiceConfiguration.Initialization();
        }
        private void UpgradeServiceStartConfiguration(IUpgradeServiceConfiguration UpgradeServiceConfiguration)
        {
            UpgradeServiceConfiguration.Initialization();
        }
        /// <summary>
        /// A missing or empty value leaves its flag false, and IsUpgrade only counts when
        /// IsFirstServiceStart has a value. Convert.ToBoolean accepts only "true" or "false",
        /// ignoring case and surrounding white space. Any other text throws FormatException, which
        /// reaches the catch in OnThreadStart.
        /// </summary>
        private void CheckIfFirstServiceStartAndUpgrade(out bool isFirstServiceStart, out bool isUpgrade)
        {
            isFirstServiceStart = false;
            isUpgrade = false;
            IDataAccess dataAccess = DependencyConfig.UnityContainer.Resolve<IDataAccess>();
            string value = dataAccess.GetAppSettingValue(EAppSetting.IsFirstServiceStart);
            string isUpgradeSetting = dataAccess.GetAppSettingValue(EAppSetting.IsUpgrade);
            // Example: IsFirstServiceStart empty and IsUpgrade "True" gives false, false, because
            // the upgrade setting is never read.
            if (!string.IsNullOrEmpty(value))
            {
                isFirstServiceStart = Convert.ToBoolean(value);
                if (!string.IsNullOrEmpty(isUpgradeSetting))
                {
                    isUpgrade = Convert.ToBoolean(isUpgradeSetting);
                }
            }
        }/// <summary>
         /// Intializes configurations for the Service host.
         /// </summary>
        private void InitializeConfiguration()
        {
            try
            {
                ///Configure Dependency container.
                DependencyConfig.Configure(ApplicationConfiguration.AppSettings);
            }
            catch (Exception ex)
            {
                this.Logger.Error("Unexpected error occurred while Initializing service " + ex.Message);
            }
        }
        public void WorkFlowEngineManagerExecute(BaseModel message)
        {
            // Resolved again for each message, and the field keeps only the latest instance.
            _workflowEngineManager = DependencyConfig.UnityContainer.Resolve<IWorkflowEngineManager>();
            // With no engine, the message is not processed and a fixed error reply is built
            // instead.
            if (_workflowEngineManager == null)
            {
                BaseModel response = new BaseModel();
                response.MetaData = new MetaData()
                {
                    Source = ClientSource.HardwareClient,
                    Target = ClientSource.HardwareClient,
                    MessageType = MessageType.Error,
                    Version = "1.0.0.0",
                    SequenceNumber = 0,
                    AckRequired = false
                };
                response.MessageHeader = new MessageHeader()
                {
                    MessageID = "ESupport",
                    Command = "Error",
                    Message = new System.Collections.Generic.Dictionary<string, dynamic>(),
                    ErrorDetails = new System.Collections.Generic.List<dynamic>()
                };
                response.MessageHeader.Status = false;
                // Replaces the list assigned just above with a single ErrorDetails object.
                response.MessageHeader.ErrorDetails = new ErrorDetails() { ErrorNumber = "1", Description = "Internal Processing Error" };
                // The return code 1 matches Status false and ErrorNumber "1" set above.
                response.MessageHeader.Message.Add("SysInfoRetCode", 1);
                // The error reply is handed on through the static ResponseEventHandler.Response
                // rather than returned to the caller.
                ResponseEventHandler.Response = response;
                return;
            }
            _workflowEngineManager.Execute(message);
        }
    }
}
