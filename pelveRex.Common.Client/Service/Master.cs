using System;
using System.Security.Principal;
using pelveRex.Common.Client.Drivers.Models;
using pelveRex.Common.Client.Drivers.Updates;
using pelveRex.Common.Client.Drivers.Updates.Models;
using pelveRex.Common.Client.Service.Core;
using Torritix.Services.SupportAssist.DriverManager;
using Unity;
using ScanValidator = pelveRex.Common.Client.Drivers.Scan.ValidateScan.ValidateScan;

namespace pelveRex.Common.Client.Service
{
    /// <summary>
    /// The DSD started by the agent for the console user: runs the driver scan of this PC
    /// (inventory, catalog validation, driver updates), logs its result through DSDLogger and, in the agent, has the
    /// drivers download utility notify the user of outdated drivers (or withdraw that notification when none are).
    /// </summary>
    public static class Master
    {
        public static void Main(WindowsIdentity identity)
        {
            var log = DSDLogger.Instance;
            try
            {
                log.Info("DSD started for " + (identity != null ? identity.Name : "no user"));
                // The user's DSD context: live until the agent disposes it for another user.
                _ = CustomApplicationContext.Instance;

                InventoryResult inventory = new SystemInventory().Scan();
                log.Info(string.Format("Inventory: service tag '{0}', system id '{1}', BIOS '{2}', {3} devices, {4} packages",
                    inventory.Tag, inventory.SystemID, inventory.BiosVersion, inventory.Devices.Count, inventory.Packages.Count));

                inventory = new ScanValidator().ValidateScanEnabled(inventory);
                log.Info(string.Format("Scan validated: product '{0}', scan enabled {1}, driver logic version {2}",
                    inventory.ProductID, inventory.ScanEnabled, inventory.DriverLogicVersion));

                ProductDeviceUpdates updates = new DriverUpdates().GetDriverUpdates(inventory);
                log.Info(string.Format("Driver updates found: {0}", updates.Updates.Count));
                foreach (var update in updates.Updates)
                {
                    log.Info(string.Format("Update {0} '{1}' {2} -> {3} for {4}: {5}",
                        update.DriverId, update.DriverTitle, update.ScanVersion, update.DriverTorritixVersion, update.ScanPnpId,
                        string.Join(" ", update.DriverFiles.ConvertAll(file => file.DownloadUrl))));
                }

                IDriversDownloadUtility driversDownloadUtility = DependencyResolver.Container?.Resolve<IDriversDownloadUtility>();
                if (updates.Updates.Count > 0)
                {
                    driversDownloadUtility?.NotifyDriversOutdated();
                }
                else
                {
                    driversDownloadUtility?.RemoveDriversOutdatedNotification();
                }
            }
            catch (Exception ex)
            {
                log.Error("Driver scan failed", ex);
            }
        }
    }
}
