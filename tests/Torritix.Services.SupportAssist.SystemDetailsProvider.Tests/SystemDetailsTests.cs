using System;
using System.Linq;
using System.Text;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SystemDetailsProvider;
using Xunit;

public class SystemDetailsTests
{
    [Fact]
    public void DeviceDetailsComeBackWhenWmiIsMissing()
    {
        // Mono has no WMI: the provider logs the failure and still answers with what it reads elsewhere.
        DeviceDetails details = new DeviceDetailsProvider().GetDeviceDetails();

        Assert.NotNull(details.Country);
        Assert.Equal("UNKN", details.Type);
        Assert.Null(details.Name);
        Assert.Equal(DateTime.MinValue, details.FirstBootDate);
    }

    [Fact]
    public void SmbiosTablesGiveSystemIdAndDates()
    {
        // A type-208 structure: 12-byte formatted area (byte 6 = 254, bytes 8/9 = system id), then the strings
        // "20150312" (manufacturing date) and "20150401" (first power-on date), ended by two zeros.
        byte[] formatted = { 208, 12, 0, 0, 0, 0, 254, 0, 0x5B, 0x07, 0, 0 };
        byte[] strings = Encoding.ASCII.GetBytes("20150312\020150401\0\0");
        var data = new SMBIOSdata();
        typeof(SMBIOSdata).GetField("_smBiosRawData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(data, formatted.Concat(strings).ToArray());

        data.GetTables();
        SMBIOStable table = Assert.Single(data.SmBiosTables);

        Assert.Equal("75B", data.GetSystemId(table));
        Assert.Equal(new DateTime(2015, 3, 12), data.GetSystemManufacturingDate(table));
        Assert.Equal(new DateTime(2015, 4, 1), data.GetSystemFirstPowerOnDate(table));
    }

    [Fact]
    public void ServiceControlFailureIsReportedAsFalse()
    {
        // Mono's ServiceController throws; the controller reports the failure instead of throwing.
        var controller = new SystemServiceController();
        Assert.False(controller.StartService("TorritixNoSuchService"));
        Assert.False(controller.StopService("TorritixNoSuchService"));
    }
}
