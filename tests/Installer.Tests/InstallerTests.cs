using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Common.IntegrityCheck.CSharp;
using Installer;
using Installer.PostAction;
using Microsoft.Win32;
using Xunit;

public class InstallerTests : IDisposable
{
    static readonly string MelvaTo = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MelvaTo");
    static readonly string[] CertIds = { "0d84", "76c0", "2236", "2f4f" };
    readonly string marker = Path.Combine(Sandbox.NewDir(), "ran.txt");

    const string ControlKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control";
    readonly object pipeTimeout = Registry.GetValue(ControlKey, "ServicesPipeTimeout", null);

    public InstallerTests()
    {
        Environment.SetEnvironmentVariable("INSTALLER_TEST_MARKER", marker);
        CleanProgramData();
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("INSTALLER_TEST_MARKER", null);
        CleanProgramData();
        Directory.Delete(Path.Combine(Path.GetTempPath(), "installer-tests"), true);
        // The post-actions write to the machine: put back what they changed.
        using (var control = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control"))
        {
            if (pipeTimeout == null) control.DeleteValue("ServicesPipeTimeout", false);
            else control.SetValue("ServicesPipeTimeout", pipeTimeout);
        }
        Registry.LocalMachine.DeleteSubKeyTree(@"Software\PelviMex", false);
        using (var store = new X509Store("PelviMex, Inc.", StoreLocation.LocalMachine))
        {
            store.Open(OpenFlags.ReadWrite);
            foreach (var cert in store.Certificates.Cast<X509Certificate2>().ToList())
                store.Remove(cert);
        }
    }

    static void CleanProgramData()
    {
        foreach (var name in new[] { "7193", "7106", "Tonopah" })
            if (Directory.Exists(Path.Combine(MelvaTo, name)))
                Directory.Delete(Path.Combine(MelvaTo, name), true);
    }

    static void WriteFiles(string dir, params (string name, string content)[] files)
    {
        foreach (var (name, content) in files)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, name)));
            File.WriteAllText(Path.Combine(dir, name), content);
        }
    }

    static void AssertSameTree(string expected, string actual)
    {
        var names = Directory.GetFiles(expected, "*", SearchOption.AllDirectories).Select(f => f.Substring(expected.Length)).OrderBy(n => n);
        Assert.Equal(names, Directory.GetFiles(actual, "*", SearchOption.AllDirectories).Select(f => f.Substring(actual.Length)).OrderBy(n => n));
        foreach (var n in names)
            Assert.Equal(File.ReadAllBytes(expected + n), File.ReadAllBytes(actual + n));
    }

    [Fact]
    public void FullPayloadIsExtractedIntoItsBuildFolder()
    {
        var folder = Sandbox.NewDir();
        WriteFiles(folder, ("dsapi.exe.config", "<configuration/>"), ("bin/lib.txt", "library"));
        File.WriteAllBytes(Path.Combine(folder, "DSAPI.exe"), Sandbox.Program(0));
        foreach (var id in CertIds)
            File.WriteAllBytes(Path.Combine(folder, $"meldanixTorritixCert{id}.cer"), Sandbox.Certificate("CN=" + id));
        File.WriteAllText(Path.Combine(folder, "INTEGRITY"), new FileIntegrity().buildIntegrityJSON(folder));
        var output = Sandbox.NewDir();

        var (code, dir) = Sandbox.Install(new Dictionary<string, byte[]> { ["Installer.payload.build1.full_compressed"] = Sandbox.FullPayload(folder, "build1") }, output);

        Assert.Equal(0, code);
        Assert.Equal(Path.Combine(output, "build1"), dir);
        AssertSameTree(folder, dir);
        // The last post-action (priority 1) installed the service.
        Assert.EndsWith("--install", File.ReadAllText(marker).Trim());

        // A failing post-action (here the integrity check) fails the install.
        File.Delete(Path.Combine(folder, "INTEGRITY"));
        Assert.Equal((int)ExitCode.GeneralFailure, Sandbox.Install(new Dictionary<string, byte[]> { ["Installer.payload.build1.full_compressed"] = Sandbox.FullPayload(folder, "build1") }, Sandbox.NewDir()).exitCode);
    }

    [Fact]
    public void DeltaPayloadPatchesTheBaseBuildIntoTheNewOne()
    {
        var output = Sandbox.NewDir();
        var baseDir = Path.Combine(output, "old1");
        WriteFiles(baseDir, ("a.txt", "hello world, version one"), ("bin/b.txt", "unchanged library"));
        var target = Sandbox.NewDir();
        WriteFiles(target, ("a.txt", "hello world, version two and more"), ("bin/b.txt", "unchanged library"), ("c.txt", "new file"));
        var delta = Sandbox.NewDir();
        foreach (var file in Directory.GetFiles(target, "*", SearchOption.AllDirectories))
        {
            var name = file.Substring(target.Length + 1);
            var basePath = Path.Combine(baseDir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(delta, name)));
            File.WriteAllBytes(Path.Combine(delta, name), File.Exists(basePath) ? Sandbox.BsDiff(File.ReadAllBytes(basePath), File.ReadAllBytes(file)) : File.ReadAllBytes(file));
        }
        var payload = new Dictionary<string, byte[]> { ["Installer.payload.old1_DELTA_new1.delta_compressed"] = Sandbox.FullPayload(delta, "old1_DELTA_new1") };

        var (code, dir) = Sandbox.Install(payload, output, extractOnly: true);

        Assert.Equal(0, code);
        Assert.Equal(Path.Combine(output, "new1"), dir);
        AssertSameTree(target, dir);
        Assert.False(Directory.Exists(Path.Combine(output, "old1_DELTA_new1")));

        // Without the base build there is nothing to patch.
        Directory.Delete(baseDir, true);
        Assert.Equal(1, Sandbox.Install(payload, output, extractOnly: true).exitCode);
    }

    [Fact]
    public void DeltaPayloadReplacesALongerFileLeftInTheNewBuild()
    {
        var output = Sandbox.NewDir();
        WriteFiles(Path.Combine(output, "old1"), ("a.txt", "version one"));
        WriteFiles(Path.Combine(output, "new1"), ("a.txt", "a much longer file left by an earlier attempt"));
        var delta = Sandbox.NewDir();
        File.WriteAllBytes(Path.Combine(delta, "a.txt"), Sandbox.BsDiff(System.Text.Encoding.ASCII.GetBytes("version one"), System.Text.Encoding.ASCII.GetBytes("version two")));
        var payload = new Dictionary<string, byte[]> { ["Installer.payload.old1_DELTA_new1.delta_compressed"] = Sandbox.FullPayload(delta, "old1_DELTA_new1") };

        Assert.Equal(0, Sandbox.Install(payload, output, extractOnly: true).exitCode);
        Assert.Equal("version two", File.ReadAllText(Path.Combine(output, "new1", "a.txt")));
    }

    [Fact]
    public void CombinedInstallerRunsEachEmbeddedInstallerSilently()
    {
        var output = Sandbox.NewDir();

        var (code, dir) = Sandbox.Install(new Dictionary<string, byte[]> { ["Installer.payload.full.exe"] = Sandbox.Program(0) }, output);

        Assert.Equal((int)ExitCode.Success, code);
        Assert.Equal(output, dir);
        var commandLine = File.ReadAllText(marker);
        Assert.Contains($"--silent --INTERNAL_SkipMultipleInstancesCheck --INTERNAL_InvokedByCombinedInstaller --installDirectory {output}", commandLine);

        // An embedded installer that fails fails the combined one.
        Assert.Equal((int)ExitCode.GeneralFailure, Sandbox.Install(new Dictionary<string, byte[]> { ["Installer.payload.full.exe"] = Sandbox.Program(3) }, output).exitCode);
    }

    [Fact]
    public void SecondInstallerStopsWhileTheInstanceEventExists()
    {
        using (new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\MELDANIX_Installer_Event"))
        {
            var (code, _) = Sandbox.Install(new Dictionary<string, byte[]> { ["Installer.payload.full.exe"] = Sandbox.Program(0) }, Sandbox.NewDir(), skipInstanceCheck: false);

            Assert.Equal((int)ExitCode.InstallerAlreadyRunning, code);
            Assert.False(File.Exists(marker));
        }
    }

    [Fact]
    public void IntegrityCheckFailsOnceAnInstalledFileChanges()
    {
        var dir = Sandbox.NewDir();
        WriteFiles(dir, ("dsapi.dll", "service"), ("bin/lib.dll", "library"));
        File.WriteAllText(Path.Combine(dir, "INTEGRITY"), new FileIntegrity().buildIntegrityJSON(dir));

        Assert.True(IntegrityCheck.ActionIntegrityCheck(dir));
        File.WriteAllText(Path.Combine(dir, "bin", "lib.dll"), "tampered");
        Assert.False(IntegrityCheck.ActionIntegrityCheck(dir));
    }

    [Fact]
    public void UpgradeMergesThePreviousWickBuildDataWithoutItsTelemetryDb()
    {
        var old = Path.Combine(MelvaTo, "7106");
        WriteFiles(old, ("datastore/appstate.db", "settings"), ("datastore/telemetry.db", "old telemetry"), ("snapshots/hardware/scan.xml", "<scan/>"));
        WriteFiles(Path.Combine(MelvaTo, "7193"), ("datastore/telemetry.db", "current telemetry"));

        Assert.True(UpgradeAppData.ActionUpgradeAppData(Sandbox.NewDir()));

        var current = Path.Combine(MelvaTo, "7193");
        Assert.Equal("settings", File.ReadAllText(Path.Combine(current, "datastore", "appstate.db")));
        Assert.Equal("<scan/>", File.ReadAllText(Path.Combine(current, "snapshots", "hardware", "scan.xml")));
        Assert.Equal("current telemetry", File.ReadAllText(Path.Combine(current, "datastore", "telemetry.db")));
        Assert.False(Directory.Exists(old));
    }

    [Fact]
    public void ServiceInstallRunsDsapiAndFailsOnItsExitCode()
    {
        var dir = Sandbox.NewDir();
        File.WriteAllBytes(Path.Combine(dir, "DSAPI.exe"), Sandbox.Program(0));

        Assert.True(InstallDSAPIService.ActionInstallDSAPIService(dir));
        Assert.EndsWith("--install", File.ReadAllText(marker).Trim());

        File.WriteAllBytes(Path.Combine(dir, "DSAPI.exe"), Sandbox.Program(3));
        Assert.False(InstallDSAPIService.ActionInstallDSAPIService(dir));
    }

    [Fact]
    public void ServicePipeTimeoutIsRaisedToSixtySecondsButNeverLowered()
    {
        Registry.SetValue(ControlKey, "ServicesPipeTimeout", 30000);
        Assert.True(UpdateServicePipeTimeout.ActionUpdateServicePipeTimeout(""));
        Assert.Equal(60000, Registry.GetValue(ControlKey, "ServicesPipeTimeout", null));

        Registry.SetValue(ControlKey, "ServicesPipeTimeout", 120000);
        UpdateServicePipeTimeout.ActionUpdateServicePipeTimeout("");
        Assert.Equal(120000, Registry.GetValue(ControlKey, "ServicesPipeTimeout", null));
    }

    [Fact]
    public void CertificatesAreAddedToTheStoreAndAMissingOneFailsTheStep()
    {
        var dir = Sandbox.NewDir();
        var thumbprints = CertIds.Select(id =>
        {
            var path = Path.Combine(dir, $"meldanixTorritixCert{id}.cer");
            File.WriteAllBytes(path, Sandbox.Certificate("CN=" + id));
            return new X509Certificate2(path).Thumbprint;
        }).ToList();

        Assert.True(CertStore.ActionCertStore(dir));
        using (var store = new X509Store("PelviMex, Inc.", StoreLocation.LocalMachine))
        {
            store.Open(OpenFlags.ReadOnly);
            Assert.All(thumbprints, t => Assert.Single(store.Certificates.Find(X509FindType.FindByThumbprint, t, false)));
        }

        File.Delete(Path.Combine(dir, "meldanixTorritixCert2f4f.cer"));
        Assert.False(CertStore.ActionCertStore(dir));
    }

    [Fact]
    public void ProductMarkerIsWrittenForOtherPelviMexProducts()
    {
        Assert.True(RegistryValues.ActionRegistryValues(""));
        Assert.Equal("TORRITIX", Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\PelviMex\PelviMex for Windows", "CustID", null));
    }

    [Fact]
    public void RunOnceEntriesOfOlderProductsAreRemovedAndOthersKept()
    {
        const string runOnce = @"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\RunOnce";
        Registry.SetValue(runOnce, "MELDANIX Healer", "healer.exe");
        Registry.SetValue(runOnce, "SupportAssist REBOOT", "reboot.exe");
        Registry.SetValue(runOnce, "installer-tests", "other.exe");

        Assert.True(RemoveRunOnceKeys.ActionRemoveRunOnceKeys(""));

        Assert.Null(Registry.GetValue(runOnce, "MELDANIX Healer", null));
        Assert.Null(Registry.GetValue(runOnce, "SupportAssist REBOOT", null));
        Assert.Equal("other.exe", Registry.GetValue(runOnce, "installer-tests", null));
        Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunOnce", true).DeleteValue("installer-tests");
    }

    [Fact]
    public void UploadAndDownloadChoicesAreWrittenToAppstateDbAndReplacedOnTheNextRun()
    {
        InstallOptions.DownloadsAllowed = false;
        try
        {
            Assert.True(SetUploadDownloadOptions.ActionSetUploadDownloadOptions(""));
            InstallOptions.UploadsAllowed = false;
            Assert.True(SetUploadDownloadOptions.ActionSetUploadDownloadOptions(""));
        }
        finally
        {
            InstallOptions.DownloadsAllowed = InstallOptions.UploadsAllowed = true;
        }

        using (var c = new SQLiteConnection($"Data Source={Path.Combine(MelvaTo, "7193", "datastore", "appstate.db")};"))
        {
            c.Open();
            string Scalar(string sql) { using (var cmd = new SQLiteCommand(sql, c)) return Convert.ToString(cmd.ExecuteScalar()); }
            Assert.Equal("2", Scalar("select count(*) from AppState"));
            Assert.Equal("False", Scalar("select data from AppState where key = 'phobos.download'"));
            Assert.Equal("False", Scalar("select data from AppState where key = 'phobos.upload'"));
        }
    }

    [Fact]
    public void DebugLogAndScheduledTaskStepsNeverFailTheInstall()
    {
        var dir = Sandbox.NewDir();
        File.WriteAllBytes(Path.Combine(dir, "LogGrabber.exe"), Sandbox.Program(0));

        // Without C:\melvato_debug_logging.test LogGrabber is not run; without the system Tasks
        // folder (none under Mono) the cleanup ends in its own catch.
        Assert.True(EnableDebugLogs.ActionEnableDebugLogs(dir));
        Assert.True(RemoveScheduledTasks.ActionRemoveScheduledTasks(dir));
        Assert.False(File.Exists(marker));
    }

    [Fact]
    public void TelemetryKeepsPushedRecordsAndThePreviousSystemId()
    {
        var guid = Guid.NewGuid();
        WriteFiles(Path.Combine(MelvaTo, "Tonopah"), ("guid.txt", guid.ToString()));

        TelemetryHelper.initializeTelemetry(true);
        TelemetryHelper.setDataUploadEnabled(false);
        TelemetryHelper.pushTelemetryInstallRecord("extract_payload", "Completed successfully");
        try { throw new InvalidOperationException("boom"); }
        catch (Exception e) { TelemetryHelper.pushTelemetryExceptionRecord(e, Common.optionalString.makeOptional("while testing")); }
        TelemetryHelper.shutdownTelemetry();
        TelemetryHelper.pushTelemetryInstallRecord("after_shutdown");

        using (var c = new SQLiteConnection($"Data Source={Path.Combine(MelvaTo, "7193", "datastore", "telemetry.db")};"))
        {
            c.Open();
            string Scalar(string sql) { using (var cmd = new SQLiteCommand(sql, c)) return Convert.ToString(cmd.ExecuteScalar()); }
            Assert.Equal(guid.ToString(), Scalar("select value from settings where key = 'systemId'"));
            Assert.Equal("False", Scalar("select value from settings where key = 'dataUploadEnabled'"));
            Assert.Equal("2", Scalar("select count(*) from records"));
            Assert.Contains("\"evt\":\"extract_payload\"", Scalar("select content from records where kind = 'InstallUninstall'"));
            Assert.Contains("while testing", Scalar("select content from records where kind = 'ExceptionRecord'"));
        }
    }
}
