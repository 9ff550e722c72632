using System;
using System.IO;
using Microsoft.Win32;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.FactoryHelper;
using Torritix.Services.SupportAssist.Repository;
using Xunit;

public class RepositoryTests
{
    static RepositoryTests()
    {
        // Mono's machine registry, private to this test run, with the home edition installed.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "reg-repository-tests-" + Guid.NewGuid().ToString("N")));
        Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Torritix\SupportAssistAgent\Profile").Close();
    }

    private static RegistryRepository NewRepository()
    {
        return new RegistryRepository { SupportAssistKeyProvider = new SupportAssistKeyProvider(), EncryptionDecryption = new EncryptionDecryption() };
    }

    [Fact]
    public void ValuesAreSetReadAndDeletedUnderTheEditionKey()
    {
        RegistryRepository repository = NewRepository();

        repository.SetValue<string>("Source", "web");
        repository.SetValue<int>("AutoCase", 1);
        Assert.Equal("web", repository.GetValue<string>("Source"));
        Assert.True(repository.GetValue<bool>("AutoCase"));
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(FactoryConstant.RegistrySAAKey))
        {
            Assert.Equal(@"SOFTWARE\Torritix\SupportAssistAgent", FactoryConstant.RegistrySAAKey);
            Assert.Equal("web", key.GetValue("Source"));
        }

        repository.SetValue<string>("Source", null);
        Assert.Null(repository.GetValue<string>("Source"));
        repository.DeleteValue<int>("AutoCase");
        Assert.Throws<InvalidCastException>(() => repository.GetValue<int>("AutoCase"));

        repository.SetValue<string>(RegistryEnum.RegistrySchemaSAAClientSecureKeys, "Type", "Consumer");
        Assert.Equal("Consumer", repository.GetValue<string>(RegistryEnum.RegistrySchemaSAAClientSecureKeys, "Type"));
    }

    [Fact]
    public void DdvInstallDirectoryIsStoredEncrypted()
    {
        RegistryRepository repository = NewRepository();

        repository.SaveDDVInstallDirectory("/opt/ddv");

        string stored = repository.GetValue<string>("InstallLocation");
        Assert.NotEqual("/opt/ddv", stored);
        Assert.Equal("/opt/ddv", repository.GetDecryptedValue(stored));
        Assert.Equal(string.Empty, repository.GetDecryptedValue(null));
    }

    [Fact]
    public void StateManagementFileIsReadFromTemp()
    {
        string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("Temp", temp);
        Directory.CreateDirectory(Path.Combine(temp, "SACBackup"));
        File.WriteAllText(Path.Combine(temp, "SACBackup", "SupportAssistAgentStateManagement.xml"), "<StateManagement><LastScan>2026-12-01</LastScan></StateManagement>");

        var state = new StateManagementXMLReaderWriter().Read();
        Assert.Equal("2026-12-01", Assert.Single(state.Items).InnerText);

        File.WriteAllText(Path.Combine(temp, "SACBackup", "SupportAssistAgentStateManagement.xml"), "<Other/>");
        Assert.Null(new StateManagementXMLReaderWriter().Read().Items);
    }
}
