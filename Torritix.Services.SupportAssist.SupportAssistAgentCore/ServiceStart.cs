using System;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// Start of the full package: opens the agent's pipe, where local clients ask for their launch arguments.
    /// The pipe's request communicator is taken from the container at start (the minimal container registers
    /// this class too, but no communicator).
    /// </summary>
    public abstract class ServiceStart : IServiceStart
    {
        private readonly IUnityContainer _container;
        private ICommunicationPipeServer _pipeServer;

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
            if (_pipeServer == null)
            {
                _pipeServer = new CommunicationPipeServer(_container.Resolve<IApiMessageCommunicator>());
                _pipeServer.Start();
            }
        }

        public virtual void Dispose()
        {
            Logger.Info("Service stop");
            if (_pipeServer != null)
            {
                _pipeServer.Stop();
                _pipeServer = null;
            }
        }
    }
}
