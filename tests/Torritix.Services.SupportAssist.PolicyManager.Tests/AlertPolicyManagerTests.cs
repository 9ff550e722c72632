using System;
using System.IO;
using System.Linq;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.DiagnosticDataProvider;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.PolicyManager;
using Torritix.Services.SupportAssist.TorritixDataVaultProvider;
using Unity;
using Unity.Lifetime;
using Xunit;

public class AlertPolicyManagerTests
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "policy-test-" + Guid.NewGuid().ToString("N"));
    private readonly IAlertPolicyManager manager;

    /// <summary>The agent's registrations (011) of the policy manager and what it is built from.</summary>
    public AlertPolicyManagerTests()
    {
        // The policy file settings name files next to the program.
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        Directory.CreateDirectory(folder);
        var container = new UnityContainer();
        container.RegisterInstance<IAppSettings>(ApplicationConfiguration.AppSettings, new ContainerControlledLifetimeManager());
        container.RegisterType<IDiagnosticDataReader, DiagnosticDataReader>();
        container.RegisterType<IDiagnosticDataTransformer, DiagnosticDataTransformer>();
        container.RegisterType<IDDVDataTransformer, DDVDataTransformer>(new ContainerControlledLifetimeManager());
        container.RegisterType<IAlertPolicyReader, AlertPolicyReader>(new ContainerControlledLifetimeManager());
        container.RegisterType<IAlertPolicyManager, AlertPolicyManager>(new ContainerControlledLifetimeManager());
        manager = container.Resolve<IAlertPolicyManager>();
    }

    private string Write(string name, string xml)
    {
        string file = Path.Combine(folder, name);
        File.WriteAllText(file, xml);
        return file;
    }

    [Fact]
    public void DiagnosticFailuresBecomeAlertsOnlyWhereAPolicyAdmitsThem()
    {
        string diag = Write("diag.xml", "<DiagnosticResults ScanType=\"Scheduled\">" +
            "<Test EventSource=\"PCDR\" EventId=\"77\" TrapId=\"MemoryTest\" Result=\"Fail\" Severity=\"Error\" Message=\"Memory error\"/>" +
            "<Test EventSource=\"PCDR\" EventId=\"78\" TrapId=\"DisplayTest\" Result=\"Fail\" Severity=\"Warning\"/>" +
            "<Test EventSource=\"PCDR\" EventId=\"79\" TrapId=\"MemoryTest\" Result=\"Pass\"/></DiagnosticResults>");
        string sysInfo = Write("sysinfo.xml", "<SystemInfo ServiceTag=\"TAG1234\"/>");

        Alert alert = Assert.Single(manager.GetDiagnosticFilteredAlerts(diag, sysInfo));

        Assert.Equal("MemoryTest", alert.TrapId);
        Assert.Equal("TAG1234", alert.ServiceTag);
        Assert.Equal(EAlertResolutionType.AutoCase, alert.ResolutionType);
        Assert.Equal("ProSupport", alert.Entitlments);
        Assert.Equal("ENABLED", alert.AutoCaseType);
        Assert.True(alert.IsScheduledOrMonitoredAlert);
        // Only DDV agent policies give a diagnostic command.
        Assert.Null(alert.DiagnosticExecutionCommand);
        Assert.True(manager.IsScheduleScan(diag));
        Assert.False(manager.IsScheduleScan(Write("manual.xml", "<DiagnosticResults ScanType=\"Manual\"/>")));
    }

    [Fact]
    public void DataVaultAlertsAreFilteredByPolicyAndGetTheDiagnosticCommand()
    {
        string records = "<Alerts><Alert TrapId=\"HardDriveFailure\" EventId=\"1001\" Severity=\"Error\"/><Alert TrapId=\"FanSpeed\" EventId=\"1003\"/>" +
            "<Alert TrapId=\"HardDriveFailure\" EventId=\"9999\"/><Alert TrapId=\"Unknown\" EventId=\"1\"/></Alerts>";

        Alert admitted = Assert.Single(manager.GetDDVFilteredAlerts(records, "TAG1234"));
        Assert.Equal("1001", admitted.EventId);
        Assert.Equal(EAlertResolutionType.Dispatch, admitted.ResolutionType);
        Assert.Equal("HardDriveTest", admitted.DiagnosticExecutionCommand);
        Assert.Equal("Hard Drive", admitted.Commodity);

        // Asking for every valid alert admits the disabled policy's alert as well.
        string file = Write("alerts.xml", records.Replace("<Alerts>", "<Alerts ServiceTag=\"TAG1234\">"));
        Assert.Equal(new[] { "HardDriveFailure", "FanSpeed" }, manager.GetDDVFilteredAlerts(file, true).Select(a => a.TrapId).ToArray());
    }

    [Fact]
    public void ManualAlertComesFromTheManualPolicyOfTheIssueType()
    {
        Alert alert = manager.GetManualAlert("TAG1234", "HardwareIssue");

        Assert.Equal("MANUAL", alert.EventSource);
        Assert.Equal("2001", alert.EventId);
        Assert.Equal(EAlertResolutionType.AutoCase, alert.ResolutionType);
        Assert.Equal(ECaseSeverity.P1, alert.CaseSeverity);
        Assert.Null(manager.GetManualAlert("TAG1234", "HardDriveFailure"));
    }

    [Fact]
    public void DispatchAttributeSplitsTheAlerts()
    {
        Alert dispatch = new Alert { RecommendationDetails = new RecommendationDetails { Status = ERecommendationStatus.Dispatch } };
        Alert other = new Alert();

        Assert.Same(dispatch, Assert.Single(manager.GetAlertsByDispatchAttribute(new[] { dispatch, other }, true)));
        Assert.Same(other, Assert.Single(manager.GetAlertsByDispatchAttribute(new[] { dispatch, other }, false)));
    }
}
