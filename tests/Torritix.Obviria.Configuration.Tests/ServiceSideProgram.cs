using System;
using System.Globalization;

namespace Torritix.Obviria.Configuration.Tests
{
    /// <summary>
    /// The service side of the cross-process state monitor test: reads one command a line from
    /// stdin, applies it to the service-side monitor and answers with the state it now holds.
    /// </summary>
    public static class ServiceSideProgram
    {
        public static int Main()
        {
            var monitor = StateMonitorFactory.CreateServiceInstance();
            Console.WriteLine("ready " + monitor.CurrentServiceState);
            string line;
            while ((line = Console.ReadLine()) != null && line != "exit")
            {
                var parts = line.Split(new[] { ' ' }, 3);
                switch (parts[0])
                {
                    case "state":
                        monitor.CurrentServiceState =
                            (ServiceStateMonitor.ServiceStates) Enum.Parse(typeof(ServiceStateMonitor.ServiceStates), parts[1]);
                        break;
                    case "busy":
                        monitor.SetBusy(parts[1]);
                        break;
                    case "progress":
                        monitor.ProgressItemName = parts[1];
                        monitor.ProgressCompletion = float.Parse(parts[2], CultureInfo.InvariantCulture);
                        break;
                    case "stage":
                        monitor.ProgressStage = parts[1];
                        break;
                    case "beat":
                        monitor.SignalHeartbeat();
                        break;
                    case "notify":
                        monitor.SendNotification(parts[1]);
                        break;
                }
                Console.WriteLine("ok " + monitor.CurrentServiceState);
            }
            StateMonitorFactory.Dispose();
            return 0;
        }
    }
}
