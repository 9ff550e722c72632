using System;
using System.IO;
using Microsoft.Win32;
using Torritix.Services.SupportAssist.FactoryHelper;
using Torritix.Services.SupportAssist.UtilityFiles;
using Xunit;

public class FactoryHelperTests
{
    static FactoryHelperTests()
    {
        // Mono's machine registry, private to this test run.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "reg-factory-tests-" + Guid.NewGuid().ToString("N")));
    }

    [Fact]
    public void EditionIsDetectedFromTheRegistryAndItsUninstallStepsRunToTheirErrorHandling()
    {
        FactoryHelper.ProjectType = EProjectType.None;
        IFactoryHelper consumer = FactoryHelper.GetInstance();
        Assert.True(consumer.IsConsumer);
        Assert.Equal("SupportAssistAgent", consumer.ApplicationName);
        Assert.Equal(EProjectType.None, FactoryHelper.ProjectType);

        Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Torritix\SupportAssistBusinessClient").Close();
        try
        {
            IFactoryHelper commercial = FactoryHelper.GetInstance();
            Assert.Equal(EProjectType.Commercial, FactoryHelper.ProjectType);
            Assert.False(commercial.IsConsumer);
            Assert.Equal(@"SOFTWARE\Torritix\SupportAssistBusinessClient\Profile", FactoryConstant.RegistrySAASecureKey);

            // schtasks/SC and the agent's pipe are not here: each step ends in its own error handling.
            commercial.DeleteAutoUpdateTask();
            commercial.DeleteACNotification();
            commercial.CanUnisntallationProceed(null);
            consumer.DeleteAutoUpdateTask();
            consumer.CanUnisntallationProceed("Success");
            consumer.CanUnisntallationProceed(null);
        }
        finally
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Torritix\SupportAssistBusinessClient");
            FactoryHelper.ProjectType = EProjectType.None;
        }
    }
}
