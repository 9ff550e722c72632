using System.Linq;
using System.Xml;
using pelveRex.Common.Client.Drivers.Models;
using pelveRex.Common.Client.Drivers.Updates;
using Xunit;

namespace pelveRex.Common.Client.Drivers.Tests
{
    [Collection("catalog")]
    public class NewestDriverTests
    {
        private static string Driver(string id, string version, string released)
        {
            return "<Driver ID='" + id + "' Category='NI' Type='DRVR' Title='" + id + "' OS='LNX64' Devices='' TorritixVersion='" + version + "' Released='" + released
                + "' VendorVersion='" + version + "' Description='d' Importance='Optional'><File ID='F" + id + "' FileName='" + id + ".exe' Type='DRVR' Format='DUP' Size='1' /></Driver>";
        }

        private static InventoryDevice Device(string id)
        {
            return new InventoryDevice { ID = id, Type = InventoryObject.TYPE.PNP, Existing = new InventoryDriver { Version = "1.0", TorritixOriginalVersion = "1.0" } };
        }

        [Fact]
        public void AHigherVersionIsNotReplacedByALowerOneReleasedLater()
        {
            // In catalog order: 3.0 from 2018, then 2.0 from 2019; once by device match, once by package PnP match.
            var inventory = new InventoryResult { ScanEnabled = true, BiosDevice = null };
            inventory.OS.Code = "LNX64";
            inventory.Devices.Add(Device(@"PCI\VEN_1AF4&DEV_1041&SUBSYS_11001AF4&REV_01"));
            inventory.Devices.Add(Device(@"PCI\VEN_1AF4&DEV_1042&SUBSYS_00021AF4&REV_01"));
            inventory.xDevicesDoc.LoadXml("<Product><Packages>"
                + @"<PnP Code='PCI\VEN_1AF4&amp;DEV_1042' DriverID='PKG3' Version='3.0' /><PnP Code='PCI\VEN_1AF4&amp;DEV_1042' DriverID='PKG2' Version='2.0' />"
                + "</Packages><Devices>"
                + @"<Device PnP='PCI\VEN_1AF4&amp;DEV_1041' OS='LNX64' DriverID='DRV3' Version='3.0' /><Device PnP='PCI\VEN_1AF4&amp;DEV_1041' OS='LNX64' DriverID='DRV2' Version='2.0' />"
                + "</Devices></Product>");
            inventory.xDriversDoc.LoadXml("<Product><Drivers>" + Driver("DRV3", "3.0", "1/1/2018") + Driver("DRV2", "2.0", "1/1/2019")
                + Driver("PKG3", "3.0", "1/1/2018") + Driver("PKG2", "2.0", "1/1/2019") + "</Drivers></Product>");

            var updates = new DriverUpdates().GetDriverUpdates(inventory);

            Assert.Equal(new[] { "DRV3", "PKG3" }, updates.Updates.Select(u => u.DriverId).OrderBy(id => id));
        }
    }
}
