using System;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.SupportAssistWebServer;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Repository;
using Torritix.Services.SupportAssist.TorritixDataVaultProvider;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// Start of the full package: starts the web-socket server (048), the troubleshoot site on
    /// AppSettings.HostName:KatanaPort and the agent's pipe, where local clients ask for their launch arguments;
    /// watches the data vault's archive folder and sends the alerts its files hold, filtered by the alert policies,
    /// with a heartbeat.
    /// The pipe's request communicator is taken from the container at start (the minimal container registers
    /// this class too, but no communicator).
    /// </summary>
    public abstract class ServiceStart : IServiceStart
    {
        private readonly IUnityContainer _container;
        private ICommunicationPipeServer _pipeServer;
        private IDisposable _site;
        private Timer _heartBeatTimer;
        private IDDVFileWatcher _ddvFileWatcher;

        protected ServiceStart(IUnityContainer container)
        {
            _container = container;
        }

        protected ILogger Logger
        {
            get { return LogManager.GetLogger(GetType()); }
        }

        public virtual void SaveMappings()
        {
            Logger.Info("SaveMappings");
        }

        public virtual void Initialization()
        {
            Logger.Info("Service start initialization");
            // The shipped encrypted server access entries (web service keys) lie next to the program.
            TorritixServerAccessProvider.Instance.InjectValues(JsonConvert.DeserializeObject<KeyValueMapperInfo>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerAccessKeys.json"))));
            _container.Resolve<IWebSocketServerManager>().StartServer();
            if (_site == null)
            {
                try
                {
                    _site = Microsoft.Owin.Hosting.WebApp.Start<global::SupportAssistWebServer.Startup>("http://" + AppSettings.HostName + ":" + AppSettings.KatanaPort + "/");
                }
                catch (Exception ex)
                {
                    Logger.Error("The troubleshoot site did not start", ex);
                }
            }

            if (_pipeServer == null)
            {
                _pipeServer = new CommunicationPipeServer(_container.Resolve<IApiMessageCommunicator>());
                _pipeServer.Start();
            }

            if (_ddvFileWatcher == null)
            {
                _ddvFileWatcher = _container.Resolve<IDDVFileWatcher>();
                _ddvFileWatcher.AlertFileCreated += (sender, file) => SendDDVAlerts(file);
                _ddvFileWatcher.Start(_container.Resolve<IRepository>().GetDDVArchiveDirectory());
            }

            if (_heartBeatTimer == null)
            {
                TimeSpan every = TimeSpan.FromMinutes(ApplicationConfiguration.AppSettings.WorkflowJobFrequency);
                _heartBeatTimer = new Timer(_ => SendHeartBeat(), null, TimeSpan.Zero, every);
                try
                {
                    _container.Resolve<INotificationProcessor>().ShowNotificationsOnRestart();
                }
                catch (Exception ex)
                {
                    Logger.Error("Notifications after restart failed", ex);
                }
            }
        }

        private void SendHeartBeat()
        {
            try
            {
                _container.Resolve<IProcessHeartBeat>().SendHeartBeat();
            }
            catch (Exception ex)
            {
                Logger.Error("Heartbeat failed", ex);
            }
        }

        private void SendDDVAlerts(string file)
        {
            try
            {
                var alerts = _container.Resolve<ISupportAssistAlertProcessor>().GetDDVAlerts(file).ToList();
                Logger.Info(string.Format("Data vault alert file {0}: {1} alerts after the alert policies", file, alerts.Count));
                _container.Resolve<IProcessHeartBeat>().SendHeartBeat(alerts);
            }
            catch (Exception ex)
            {
                Logger.Error("Data vault alert file " + file + " failed", ex);
            }
        }

        public virtual void Dispose()
        {
            Logger.Info("Service stop");
            _ddvFileWatcher?.Stop();
            _ddvFileWatcher = null;
            _heartBeatTimer?.Dispose();
            _heartBeatTimer = null;
            _container.Resolve<IWebSocketServerManager>().StopServer();
            if (_site != null)
            {
                _site.Dispose();
                _site = null;
            }

            if (_pipeServer != null)
            {
                _pipeServer.Stop();
                _pipeServer = null;
            }
        }
    }
}
