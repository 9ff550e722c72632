using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Threading;
using pelveRex.Common.Client.Core;
using pelveRex.Common.Client.Service;
using Xunit;

namespace pelveRex.Common.Client.Drivers.Tests
{
    [Collection("catalog")]
    public class MasterTests
    {
        [Fact]
        public void Main_ScansThisPcAgainstTheCatalogAndLogsTheResult()
        {
            ServiceTagInformation.ServiceTag = "TST1234";
            SystemInventory.BiosSystemId = "0A7F";
            DSDLogger.LogFile = Path.Combine(Path.GetTempPath(), "dsd-test-" + Guid.NewGuid().ToString("N"), "DSD.log");
            new Thread(() => DSDLogger.Instance.LoggerMonitor()).Start();

            Master.Main(WindowsIdentity.GetCurrent());

            var log = "";
            var clock = Stopwatch.StartNew();
            while (!log.Contains("Driver updates found") && !log.Contains("Driver scan failed") && clock.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(50);
                log = File.Exists(DSDLogger.LogFile) ? File.ReadAllText(DSDLogger.LogFile) : "";
            }
            Assert.Contains("service tag 'TST1234', system id '0A7F'", log);
            Assert.Contains("Scan validated: product 'vm01', scan enabled True, driver logic version 2", log);
            Assert.Contains("Driver updates found: ", log);
            Assert.False(CustomApplicationContext.IsDisposed);
        }
    }
}
