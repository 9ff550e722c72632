using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.ServiceShell.Host;

namespace Torritix.Obviria.Update.ExampleClient
{
    /// <summary>
    /// Calls the update service: reads the activity log and last check, collects the inventory and
    /// scans for applicable updates.
    /// Usage: ExampleClient [net.tcp address]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var address = args.Length > 0 ? args[0] : UpdateHost.DefaultAddress;
            var factory = new ChannelFactory<IUpdate>(UpdateHost.CreateBinding(), address);
            var update = factory.CreateChannel();
            var app = new ApplicationInfo { Name = "ExampleClient", Version = "1.0" };

            Console.WriteLine("Last check: " + update.GetLastCheck(app));

            Console.WriteLine("Inventory:");
            Console.WriteLine(((InventoryResult) Run(update, update.GetInventoryData(app))).InventoryXml);

            Console.WriteLine("Applicable updates:");
            var result = Run(update, update.GetApplicableUpdatesData(app));
            if (result is UpdatesResult updates)
                updates.Updates.ForEach(u => Console.WriteLine("  " + u));
            else
                Console.WriteLine("  none: " + result?.Error);

            Console.WriteLine("Activity log:");
            using (var log = update.GetActivityLog(app, new TimeRange(), Language.English))
            using (var reader = new StreamReader(log, System.Text.Encoding.Unicode))
                Console.WriteLine(reader.ReadToEnd());

            ((IClientChannel) update).Close();
            factory.Close();
            return 0;
        }

        private static OperationResult Run(IUpdate update, Guid operationId)
        {
            OperationProgress progress;
            do
            {
                Thread.Sleep(200);
                progress = update.GetOperationProgress(operationId);
                Console.WriteLine($"  {progress.Stage} {progress.ItemName} {progress.Completion:P0}");
            } while (!progress.IsCompleted && progress.OperationId == operationId);
            return update.GetOperationResult(operationId);
        }
    }
}
