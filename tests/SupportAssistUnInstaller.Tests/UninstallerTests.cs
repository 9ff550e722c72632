using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Microsoft.Win32;
using Torritix.Services.SupportAssist.AppxPackageUtilities;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.SupportAssistUninstaller;
using Xunit;

public class UninstallerTests
{
    private static readonly string Registry = Path.Combine(Path.GetTempPath(), "reg-uninstaller-tests-" + Guid.NewGuid().ToString("N"));
    private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
    private readonly string root = Path.Combine(Path.GetTempPath(), "uninstaller-test-" + Guid.NewGuid().ToString("N"));

    static UninstallerTests()
    {
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Registry);
    }

    private static void CopyProgram(string folder)
    {
        Directory.CreateDirectory(folder);
        foreach (string file in Directory.GetFiles(Bin))
        {
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
        }
    }

    /// <summary>Runs the uninstaller under Mono with its temp folder, home and machine registry inside the test folder.</summary>
    private Process Run(string exe, string path = null)
    {
        var start = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false };
        start.EnvironmentVariables["TMPDIR"] = Path.Combine(root, "tmp");
        start.EnvironmentVariables["HOME"] = Path.Combine(root, "home");
        start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        start.EnvironmentVariables.Remove("SystemRoot");
        if (path != null) start.EnvironmentVariables["PATH"] = path + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
        Directory.CreateDirectory(Path.Combine(root, "tmp"));
        Process process = Process.Start(start);
        Assert.True(process.WaitForExit(60000));
        return process;
    }

    private string WaitForLog(string text)
    {
        string log = Path.Combine(root, "tmp", "SupportAssistUninstaller.log");
        for (int i = 0; i < 600; i++)
        {
            if (File.Exists(log))
            {
                string content = File.ReadAllText(log);
                if (content.Contains(text)) return content;
            }
            Thread.Sleep(100);
        }
        return File.Exists(log) ? File.ReadAllText(log) : string.Empty;
    }

    [Fact]
    public void UninstallerRelaunchesFromTheSystemTempFolder()
    {
        string install = Path.Combine(root, "install");
        CopyProgram(install);
        CopyProgram(Path.Combine(install, "Uninstall"));
        File.WriteAllText(Path.Combine(install, "Windows.winmd"), "metadata");

        Assert.Equal(0, Run(Path.Combine(install, "SupportAssistUnInstaller.exe")).ExitCode);

        string log = WaitForLog("Successfully Uninstalled");
        Assert.Contains("Uninstallation Triggered", log);
        Assert.DoesNotContain("Exception caught while copying files", log);
        Assert.True(File.Exists(Path.Combine(root, "tmp", "Uninstall", "SupportAssistUnInstaller.exe")));
        Assert.True(File.Exists(Path.Combine(root, "tmp", "Uninstall", "Windows.winmd")));
    }

    private sealed class DeRegistration : IApiMessageCommunicator
    {
        public string Request;

        public bool ExecuteRequest(ICommunicationPipeServer pipeServer, string requestMessage)
        {
            Request = requestMessage;
            pipeServer.SendMessage("{\"Status\":\"Success\"}");
            return true;
        }
    }

    [Fact]
    public void ClientDeregistersThroughTheAgentsPipe()
    {
        Directory.CreateDirectory(root);
        Utility.logFilePath = Path.Combine(root, "uninstall.log");
        var agent = new DeRegistration();
        var server = new CommunicationPipeServer(agent);
        server.Start();
        try
        {
            new UninstallActions().DeRegisterClient();
        }
        finally
        {
            server.Stop();
        }

        Assert.Contains("\"RequestType\":\"DeRegisterWithPhomeServer\"", agent.Request);
        Assert.DoesNotContain("Error Occured while DeRegitering Client", File.ReadAllText(Utility.logFilePath));
    }

    [Fact]
    public void UninstallRemovesShortcutsAndStartsMsiexecWhenTheUninstallKeyExists()
    {
        string productCode = Torritix.Services.SupportAssist.FactoryHelper.FactoryHelper.GetInstance().GetProductCode();
        using (RegistryKey machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
        using (machine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + productCode))
        {
        }
        string desktop = Path.Combine(root, "home", "Desktop", "SupportAssist.lnk");
        string pinned = Path.Combine(root, "home", ".config", "Microsoft", "Internet Explorer", "Quick Launch", "User Pinned", "TaskBar", "SupportAssistUI.lnk");
        foreach (string shortcut in new[] { desktop, pinned })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(shortcut));
            File.WriteAllText(shortcut, "shortcut");
        }
        // msiexec is a Windows program: a script of that name records how it was started.
        string tools = Path.Combine(root, "tools");
        Directory.CreateDirectory(tools);
        string msiexec = Path.Combine(tools, "msiexec.exe");
        File.WriteAllText(msiexec, "#!/bin/sh\necho \"$@\" > \"" + Path.Combine(root, "msiexec.args") + "\"\n");
        Process.Start("chmod", "+x \"" + msiexec + "\"").WaitForExit();
        string program = Path.Combine(root, "program");
        CopyProgram(program);

        Run(Path.Combine(program, "SupportAssistUnInstaller.exe"), tools);

        Assert.Contains("Successfully Uninstalled", WaitForLog("Successfully Uninstalled"));
        Assert.False(File.Exists(desktop));
        Assert.False(File.Exists(pinned));
        // The script creates the file before it writes the arguments into it.
        string args = Path.Combine(root, "msiexec.args");
        SpinWait.SpinUntil(() => File.Exists(args) && File.ReadAllText(args).Contains("\n"), 60000);
        Assert.Equal("/x " + productCode + " /qb!- /norestart", File.ReadAllText(args).Trim());
    }

    private static void WritePackage(string file, string name)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.Delete(file);
        using (ZipArchive zip = ZipFile.Open(file, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(zip.CreateEntry("AppxManifest.xml").Open()))
        {
            writer.Write("<Package xmlns=\"http://schemas.microsoft.com/appx/manifest/foundation/windows10\"><Identity Name=\"" + name +
                "\" Publisher=\"CN=Test Publisher\" Version=\"1.2.3.0\" ProcessorArchitecture=\"x64\" /></Package>");
        }
    }

    [Fact]
    public void AppPackageUtilityInstallsTrustedPackagesAndFindsNoProductPackage()
    {
        string folder = Path.Combine(Bin, "appx-test");
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
        WritePackage(Path.Combine(folder, "App.appx"), "Test.App");
        IAppxDeploymentUtility utility = new AppxDeploymentUtility();

        // A package without its dependencies is refused.
        Assert.Equal(DeploymentStatus.Failed, utility.InstallAppxPackage(folder).Result);

        WritePackage(Path.Combine(folder, "Dependencies", "Runtime.appx"), "Test.Runtime");
        // Provisioning is for the product's family, which this package is not: the per-user add
        // succeeds, but the install still reports the failed provisioning.
        Assert.Equal(DeploymentStatus.Failed, utility.InstallAppxPackage(folder).Result);
        Assert.Equal(DeploymentStatus.Failed, utility.InstallAppxPackage(folder, isUpdate: true).Result);

        // Only the product's own package family counts; none is installed here.
        Assert.False(utility.IsAppxPackageInstalled());
        Assert.Null(utility.GetAppxInstalledVersionsForCurrentUser());
        Assert.Equal(DeploymentStatus.Failed, utility.UnInstallAppxPackage().Result);
    }
}
