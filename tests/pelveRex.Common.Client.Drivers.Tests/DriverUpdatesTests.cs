using System.Linq;
using Microsoft.Win32;
using pelveRex.Common.Client.Core;
using pelveRex.Common.Client.Drivers.Models;
using pelveRex.Common.Client.Drivers.Updates;
using Xunit;
using ScanValidator = pelveRex.Common.Client.Drivers.Scan.ValidateScan.ValidateScan;

namespace pelveRex.Common.Client.Drivers.Tests
{
    [Collection("catalog")]
    public class DriverUpdatesTests
    {
        private const string BalloonKey = @"SOFTWARE\Torritix\VirtioBalloon";
        private const string GuestToolsCode = "{6F1E0C2A-3B4D-4E5F-8A9B-0C1D2E3F4A5B}";
        private const string GuestToolsUninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + GuestToolsCode;

        public DriverUpdatesTests()
        {
            ServiceTagInformation.ServiceTag = "TST1234";
        }

        private static InventoryResult ValidatedInventory()
        {
            var inventory = new InventoryResult { SystemID = "0A7F", Tag = "TST1234" };
            inventory.OS.Code = "LNX64";
            inventory.Devices.Add(Device(@"PCI\VEN_1AF4&DEV_1041&SUBSYS_11001AF4&REV_01", "6.1"));
            inventory.Devices.Add(Device(@"PCI\VEN_1AF4&DEV_1042&SUBSYS_00021AF4&REV_01", "6.20.0"));
            inventory.Devices.Add(Device(@"PCI\VEN_1AF4&DEV_1045&SUBSYS_00051AF4&REV_01", "6.0"));
            inventory.Packages.Add(new InventoryPackage { Name = "Guest Tools", ID = GuestToolsCode, Type = InventoryObject.TYPE.MSI, Existing = new InventoryDriver { Version = "2.0" } });
            inventory.BiosDevice = Device("BIOS", "1.10.0");
            return new ScanValidator().ValidateScanEnabled(inventory);
        }

        private static InventoryDevice Device(string id, string version)
        {
            return new InventoryDevice { ID = id, Type = InventoryObject.TYPE.PNP, Existing = new InventoryDriver { Version = version, TorritixOriginalVersion = version } };
        }

        [Fact]
        public void GetDriverUpdates_ReturnsNewerCatalogDriversWithDownloadUrls()
        {
            var updates = new DriverUpdates().GetDriverUpdates(ValidatedInventory());

            Assert.Equal("vm01", updates.ProductCode);
            Assert.Equal(new[] { "BIOS01", "DRV01", "DRV03", "DRV04" }, updates.Updates.Select(u => u.DriverId).OrderBy(id => id));
            var network = updates.Updates.Single(u => u.DriverId == "DRV01");
            Assert.Equal("6.1", network.ScanVersion);
            Assert.Equal("7.1.0", network.DriverTorritixVersion);
            Assert.Equal("http://127.0.0.1/downloads/VirtIO-Network-Driver_7.1.0.exe", network.DriverFiles.Single().DownloadUrl);
            Assert.False(network.DriverFiles.Single().IsMup); // device catalog match
            Assert.True(updates.Updates.Single(u => u.DriverId == "DRV03").DriverFiles.Single().IsMup); // MSI product code match
        }

        [Fact]
        public void GetDriverUpdates_VersionsInstalledPerRegistry_SuppressThoseDrivers()
        {
            try
            {
                using (var key = Registry.LocalMachine.CreateSubKey(BalloonKey))
                    key.SetValue("Version", "7.0");
                using (var key = Registry.LocalMachine.CreateSubKey(GuestToolsUninstallKey))
                    key.SetValue("DisplayVersion", "2.1.0");

                var updates = new DriverUpdates().GetDriverUpdates(ValidatedInventory());

                Assert.Equal(new[] { "BIOS01", "DRV01" }, updates.Updates.Select(u => u.DriverId).OrderBy(id => id));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(BalloonKey, false);
                Registry.LocalMachine.DeleteSubKeyTree(GuestToolsUninstallKey, false);
            }
        }
    }
}
