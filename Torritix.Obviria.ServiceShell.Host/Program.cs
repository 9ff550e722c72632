using System;
using System.Configuration;
using System.Threading;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.Storage;

namespace Torritix.Obviria.ServiceShell.Host
{
    /// <summary>
    /// The service shell: registers the framework's services, publishes the service state, loads the
    /// modules and hosts the update service until Ctrl+C or "stop" on its input.
    /// </summary>
    public static class Program
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// Arguments (optional): --address=&lt;net.tcp address&gt; and --data=&lt;data folder&gt;, which
        /// override the settings UpdateAddress and Obviria.DataPath of the .config.
        /// </summary>
        public static int Main(string[] args)
        {
            string address = ConfigurationManager.AppSettings["UpdateAddress"];
            foreach (var arg in args)
            {
                if (arg.StartsWith("--address="))
                    address = arg.Substring("--address=".Length);
                else if (arg.StartsWith("--data="))
                    ServiceCfg.DataPath = arg.Substring("--data=".Length);
            }

            // WCF calls and synchronous downloads wait on thread-pool work; Mono grows a small pool
            // slowly on a busy machine, so the pool starts with room for both.
            ThreadPool.SetMinThreads(32, 32);
            ServiceFactoryPool.Register("Storage.Principal", new PrincipalRegistryFactory());
            var monitor = StateMonitorFactory.CreateServiceInstance();
            monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.Starting;

            var manager = new ServiceManager();
            manager.Load((ConfigurationManager.AppSettings["Modules"] ?? string.Empty).Split(';'));

            using (var services = new UpdateHost(address))
            {
                monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.Ready;
                Console.WriteLine("Serving IUpdate at " + services.Address);

                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                new Thread(() =>
                {
                    string line;
                    while ((line = Console.ReadLine()) != null && line.Trim() != "stop")
                    {
                    }
                    if (line != null)
                        stop.Set();
                }) { IsBackground = true }.Start();
                stop.WaitOne();

                if (!manager.ScheduleDisable())
                    _Logger.Warn("A module asked to keep the service running; stopping anyway on request");
                monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.Stopping;
            }

            manager.Unload();
            monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.Stopped;
            StateMonitorFactory.Dispose();
            return 0;
        }
    }
}
