using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SecurityUtility;
using Xunit;

public class BaseTests
{
    static BaseTests()
    {
        // Mono's machine registry, private to this test run.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "reg-base-tests-" + Guid.NewGuid().ToString("N")));
    }

    [Fact]
    public void EncryptedTextComesBackOnlyWithTheSameKey()
    {
        var crypto = new EncryptionDecryption();
        var key = new SupportAssistKeyProvider();

        string encrypted = crypto.EncryptString("secret value", key);

        Assert.NotEqual("secret value", encrypted);
        Assert.Equal("secret value", crypto.DecryptString(encrypted, new SupportAssistKeyProvider()));
        Assert.ThrowsAny<CryptographicException>(() =>
        {
            string other = crypto.DecryptString(encrypted, new DeploymentKeyProvider());
            if (other == "secret value") return;
            throw new CryptographicException("different text");
        });
    }

    [Theory]
    [InlineData("https://api.torritix.com/heartbeat/", true)]
    [InlineData("https://torritix.com/", true)]
    [InlineData("http://api.torritix.com/", false)]
    [InlineData("https://eviltorritix.com/", false)]
    [InlineData("https://api.torritix.com.example.net/", false)]
    [InlineData("not a url", false)]
    public void DomainCheckAcceptsOnlyTrustedHttpsHosts(string url, bool accepted)
    {
        Assert.Equal(accepted, SecurityHelper.ValidateDomain(url));
    }

    [Fact]
    public void AppStateKeepsSettingsAndTheNotificationQueue()
    {
        var store = new DataAccess(new SupportAssistKeyProvider(), new UnitOfWork(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db")));

        store.SaveAppSettingValue(EAppSetting.RegAccesToken, "token-1", true);
        store.SaveAppSettingValue(EAppSetting.IsFirstServiceStart, "True");
        Assert.Equal("token-1", store.GetAppSettingValue(EAppSetting.RegAccesToken));
        Assert.Equal("True", store.GetAppSettingValue(EAppSetting.IsFirstServiceStart));
        Assert.Null(store.GetAppSettingValue(EAppSetting.IsUpgrade));

        NotificationModel queued = store.SaveNotificationQueue("WarrantyStatus", false);
        Assert.Equal(queued.QueueId, store.GetNotificationQueueIdByName("WarrantyStatus"));
        Assert.Equal(queued.QueueId, store.SaveNotificationQueue("WarrantyStatus", false).QueueId);
        Assert.Contains(store.GetAllValidAndNotShownNotificationQueue(), n => n.QueueId == queued.QueueId);

        Assert.True(store.UpdateNotificatinQueueStatus(queued.QueueId, ENotificationStatus.Show, false, true));
        Assert.DoesNotContain(store.GetAllValidAndNotShownNotificationQueue(), n => n.QueueId == queued.QueueId);

        Assert.Equal("WarrantyStatus", store.DeleteNotificationFromQueue((int)queued.QueueId).Name);
        Assert.Equal(0, store.GetNotificationQueueIdByName("WarrantyStatus"));
    }
}
