using System.Linq;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.TorritixDataVaultProvider;
using Xunit;

public class DataVaultTests
{
    [Fact]
    public void AlertRecordsBecomeDdvAlertsOfTheDevice()
    {
        string records = "<Alerts><Alert TrapId=\"HardDriveFailure\" EventId=\"1001\" Severity=\"Error\"><Message>SMART failure</Message></Alert>" +
                         "<Alert TrapId=\"FanSpeed\" EventId=\"1003\" /></Alerts>";

        Alert[] alerts = new DDVDataTransformer().GetAlerts(records, "TAG1").ToArray();

        Assert.Equal(new[] { "HardDriveFailure", "FanSpeed" }, alerts.Select(a => a.TrapId).ToArray());
        Assert.All(alerts, a => Assert.Equal("DDV", a.EventSource));
        Assert.Equal("TAG1", alerts[0].ServiceTag);
        Assert.Equal(ESeverity.Error, alerts[0].Severity);
        Assert.Equal("SMART failure", alerts[0].Message);
    }
}
