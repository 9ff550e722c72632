/*
 * Starts or stops a named Windows service and waits up to 30 seconds for it to reach the target
 * state. Both public methods route into one helper. The helper reports true when the service ends
 * in, or already was in, the requested state. It reports false when the service cannot be opened
 * or any step throws, including a wait that times out. The ServiceController is disposed whenever
 * it was created.
 */
using System;
using System.ServiceProcess;
using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.SystemDetailsProvider
{
    public class SystemServiceController : ISystemServiceController
    {
        private static readonly Logger.ILogger Logger = Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(DeviceDetailsProvider), "");
        
        public bool StartService(string serviceName)
        {
            return ServiceAction(serviceName, true);
        }

        public bool StopService(string serviceName)
        {
            return ServiceAction(serviceName, false);
        }

        private static bool ServiceAction(string serviceName, bool start)
        {
            var action = start ? "Started" : "Stopped";
            ServiceController serviceController = null;
            try
            {
                // One timeout serves both the wait for a pending transition and the wait after
                // Start or Stop, so a single call can block for about 60 seconds.
                var timeout = TimeSpan.FromSeconds(30);

                // Find the specified servicename
                try
                {
                    serviceController = new ServiceController(serviceName);
                }
                catch (Exception ex)
                {
                    Logger.Error(string.Format("Unable to find the specfied service {0} ", serviceName), ex);
                    return false;
                }

                if (start)
                {
                    // A service that is already starting is given time to finish, and the method
                    // returns true if it reaches Running.
                    if (serviceController.Status == ServiceControllerStatus.StartPending)
                        serviceController.WaitForStatus(ServiceControllerStatus.Running, timeout);

                    if (serviceController.Status == ServiceControllerStatus.Running)
                    {
                        Logger.Info(string.Format("Service {0} has been successfully {1}", serviceName, action));
                        return true;
                    }

                    // If Running is not reached within the timeout, WaitForStatus throws and the
                    // outer catch returns false.
                    serviceController.Start();
                    serviceController.WaitForStatus(ServiceControllerStatus.Running, timeout);
                }
                else
                {
                    // Mirrors the start branch: a pending stop is awaited before Stop is sent.
                    if (serviceController.Status == ServiceControllerStatus.StopPending)
                        serviceController.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                    if (serviceController.Status == ServiceControllerStatus.Stopped)
                    {
                        Logger.Info(string.Format("Service {0} has been successfully {1}", serviceName, action));
                        return true;
                    }

                    serviceController.Stop();
                    serviceController.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                }
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Error encountered for Service '{0}' to be '{1}' with exception details {2}", serviceName, action, e.Message));
                return false;
            }
            finally
            {
                if(serviceController != null)
                    serviceController.Dispose();
            }
            // Reached only after the Start or Stop request and its wait both succeed.
            return true;
        }
    }
}
