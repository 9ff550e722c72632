/*
 * Declares starting and stopping a Windows service by name, each reporting success as a bool.
 */
using System.ServiceProcess;

namespace Torritix.Services.SupportAssist.SystemDetailsProvider
{
    public interface ISystemServiceController
    {
        bool StartService(string serviceName);
        bool StopService(string serviceName);
    }
}
