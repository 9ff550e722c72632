using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using pelveRex.Common.Client.Core;
using pelveRex.Common.Client.Service;
using Stubs.CatalogServer;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.SupportAssistAgent;
using Xunit;

/// <summary>
/// The driver scan (DSD) that the agent's start runs for the console session, against the catalog stand-in.
/// </summary>
public class DriverScanStartTests : AgentTestBase
{
    // A product code without letters: Mono's registry keeps key names in lower case.
    private const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{36363636-0036-4036-9036-363636360036}";

    [Fact]
    public void AgentStartScansThisPcAgainstTheCatalogAndQueuesTheDriverOutdatedNotification()
    {
        // A catalog for system id 0B36 whose one package (an installed MSI, 1.0 here) has version 2.0.
        string folder = Path.Combine(Path.GetTempPath(), "dsd-catalog-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(folder, "t36", "1"));
        File.WriteAllText(Path.Combine(folder, "Products.xml"), "<Catalog><Product ID=\"T36\" Name=\"Test PC\" BiosSysID=\"0B36\" ScanEnabled=\"Y\" DriverLogicVersion=\"1\" /></Catalog>");
        File.WriteAllText(Path.Combine(folder, "t36", "1", "Devices.xml"), "<Product ID=\"T36\"><Packages><InstalledMsi Code=\"" + Path.GetFileName(Uninstall) + "\" DriverID=\"APP01\" Version=\"2.0\" /></Packages></Product>");
        File.WriteAllText(Path.Combine(folder, "t36", "1", "Drivers.xml"), "<Product ID=\"T36\"><Drivers><Driver ID=\"APP01\" Category=\"AP\" Type=\"APAC\" Title=\"Test Tools\" OS=\"\" Devices=\"\" TorritixVersion=\"2.0\" Released=\"6/1/2021\" VendorVersion=\"2.0\" Description=\"Tools.\" Importance=\"Recommended\">" +
            "<File ID=\"F01\" FileName=\"Test-Tools_2.0.msi\" Type=\"APAC\" Format=\"MSI\" Size=\"1\" /></Driver></Drivers></Product>");
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Uninstall))
        {
            key.SetValue("WindowsInstaller", 1);
            key.SetValue("DisplayName", "Test Tools");
            key.SetValue("DisplayVersion", "1.0");
        }
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var data = new DataAccess(new SupportAssistKeyProvider());
        data.DeleteNotificationFromQueue((int)data.GetNotificationQueueIdByName("DriverOutdated"));
        // The driver settings (DorreRa.Url, ServiceTag, BiosSystemId, DSDLogFile) as the agent's appSettings give them.
        DorreRaConfig.Url = "http://127.0.0.1:" + port + "/catalog/";
        ServiceTagInformation.ServiceTag = "TAG0036";
        SystemInventory.BiosSystemId = "0B36";
        DSDLogger.LogFile = Path.Combine(folder, "DSD.log");

        using (var catalog = new CatalogServer(folder, port))
        {
            catalog.Start();
            SupportAssistAgent agent = StartAgent();
            string log = "";
            for (int i = 0; i < 600 && !(log.Contains("Driver updates found") && data.GetNotificationQueueIdByName("DriverOutdated") > 0) && !log.Contains("Driver scan failed"); i++)
            {
                Thread.Sleep(50);
                log = File.Exists(DSDLogger.LogFile) ? File.ReadAllText(DSDLogger.LogFile) : "";
            }
            agent.StopDebugMode();
            Registry.LocalMachine.DeleteSubKeyTree(Uninstall, false);

            Assert.Contains("service tag 'TAG0036', system id '0B36'", log);
            Assert.Contains("Scan validated: product 't36', scan enabled True, driver logic version 1", log);
            Assert.Contains("Driver updates found: 1", log);
            Assert.Contains("Update APP01 'Test Tools' 1.0 -> 2.0", log);
            Assert.True(data.GetNotificationQueueIdByName("DriverOutdated") > 0);
        }
    }
}
