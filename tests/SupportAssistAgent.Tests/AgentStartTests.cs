using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using log4net.Appender;
using log4net.Config;
using Microsoft.Win32;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.BaseUnityConfiguration;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.FactoryHelper;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistAgent;
using Unity;
using Xunit;

/// <summary>
/// The agent's start as mono-service runs it (SupportAssistAgent -> BootStrapperMinimized -> 040 container), in-process.
/// </summary>
public class AgentStartTests : AgentTestBase
{
    [Fact]
    public void ServiceStartConfiguresTheMinimalContainerAndStops()
    {
        SupportAssistAgent agent = StartAgent();

        Assert.True(DependencyConfiguration.IsInitialized);
        IUnityContainer container = DependencyConfiguration.Container;
        // What the minimal start resolves: the first-start configuration and the app-state store.
        Assert.IsAssignableFrom<Torritix.Services.SupportAssist.SupportAssistAgentCore.Consumer.ConsumerFirstServiceConfigurationMin>(container.Resolve<Torritix.Services.SupportAssist.SupportAssistInfrastructure.IFirstServiceConfigurationMin>());
        Assert.Same(container.Resolve<IDataAccess>(), container.Resolve<IDataAccess>());
        // The "SupportAssist" key provider stays the repository's own one (no later registration replaces it).
        Assert.Same(ApplicationConfiguration.AppSettings.Repository.SupportAssistKeyProvider, container.Resolve<IKeyProvider>("SupportAssist"));
        Assert.DoesNotContain("Error occured during service start", Log());
        agent.StopDebugMode();
        Assert.Contains("Service stopped", Log());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void FirstServiceStartIsHandedToTheFullPackageThroughTheAppStateStore(bool isUpgrade)
    {
        SetAgentValue("FirstServiceStart", "True");
        if (isUpgrade)
        {
            SetAgentValue("IsUpgrade", "True");
        }

        StartAgent().StopDebugMode();

        // The first start's registry changes: the flag is cleared and the S-mode fact recorded.
        Assert.Equal("False", GetAgentValue("FirstServiceStart"));
        Assert.Equal("False", GetAgentValue("IsWin10S"));
        IDataAccess dataAccess = DependencyConfiguration.Container.Resolve<IDataAccess>();
        Assert.Equal("True", dataAccess.GetAppSettingValue(EAppSetting.IsFirstServiceStart));
        Assert.Equal(isUpgrade.ToString(), dataAccess.GetAppSettingValue(EAppSetting.IsUpgrade));

        // A later start leaves the store as it is (the full package clears the flags after its own first start).
        dataAccess.SaveAppSettingValue(EAppSetting.IsFirstServiceStart, "False");
        StartAgent().StopDebugMode();
        Assert.Equal("False", dataAccess.GetAppSettingValue(EAppSetting.IsFirstServiceStart));
    }

    [Fact]
    public void WithoutTheFullPackageTheInstallerTimerRunsAndFindsNoInstaller()
    {
        SupportAssistAgent agent = StartAgent();
        object bootStrapper = BootStrapperOf(agent);
        var timer = (System.Timers.Timer)bootStrapper.GetType().GetField("CheckPatchUpgradeTaskTimer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(bootStrapper);
        Assert.True(timer.Enabled);
        Assert.Equal(ApplicationConfiguration.AppSettings.WorkflowJobFrequency * 60000, timer.Interval);

        // A tick: the installer named in the install folder is not there, so nothing is launched and the timer goes on.
        Assert.False(File.Exists(Path.Combine(DependencyConfiguration.Container.Resolve<IDataAccess>().GetInstallationDir(), "SupportAssistInstaller.exe")));
        bootStrapper.GetType().GetMethod("FullPackageInstallation", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(bootStrapper, new object[] { null, null });
        Assert.Contains("Full Package Installation Initiated", Log());
        Assert.DoesNotContain("Error Occurrd while installing the full package", Log());
        Assert.True(timer.Enabled);
        agent.StopDebugMode();
        timer.Stop();
    }
}
