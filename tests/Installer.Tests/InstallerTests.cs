using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using Common.IntegrityCheck.CSharp;
using Installer;
using Installer.PostAction;
using Microsoft.Win32;
using Xunit;

public class InstallerTests : IDisposable
{
    static readonly string MelvaTo = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MelvaTo");
    readonly string marker = Path.Combine(Sandbox.NewDir(), "ran.txt");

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
        var output = Sandbox.NewDir();

        var (code, dir) = Sandbox.Install(new Dictionary<string, byte[]> { ["Installer.payload.build1.full_compressed"] = Sandbox.FullPayload(folder, "build1") }, output, extractOnly: true);

        Assert.Equal(0, code);
        Assert.Equal(Path.Combine(output, "build1"), dir);
        AssertSameTree(folder, dir);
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
        const string key = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control";
        var before = Registry.GetValue(key, "ServicesPipeTimeout", null);
        try
        {
            Registry.SetValue(key, "ServicesPipeTimeout", 30000);
            Assert.True(UpdateServicePipeTimeout.ActionUpdateServicePipeTimeout(""));
            Assert.Equal(60000, Registry.GetValue(key, "ServicesPipeTimeout", null));

            Registry.SetValue(key, "ServicesPipeTimeout", 120000);
            UpdateServicePipeTimeout.ActionUpdateServicePipeTimeout("");
            Assert.Equal(120000, Registry.GetValue(key, "ServicesPipeTimeout", null));
        }
        finally
        {
            using (var control = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control", true))
            {
                if (before == null) control.DeleteValue("ServicesPipeTimeout", false);
                else control.SetValue("ServicesPipeTimeout", before);
            }
        }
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
