using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Notification;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using Torritix.Services.SupportAssist.UtilityFiles;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Windows.UI.Notifications;
using Xunit;

public class NotificationManagerTests : IDisposable
{
    private readonly IUnitOfWork store = new UnitOfWork(Path.Combine(Path.GetTempPath(), "notify-" + Guid.NewGuid().ToString("N") + ".db"));
    private readonly IDataAccess data;
    private readonly INotificationManager manager;

    static NotificationManagerTests()
    {
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "reg-notify-tests-" + Guid.NewGuid().ToString("N")));
    }

    /// <summary>The agent's registrations of the types the notification classes take from the container (011/040).</summary>
    public NotificationManagerTests()
    {
        var container = new UnityContainer();
        container.RegisterType<IDataAccess, DataAccess>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new SupportAssistKeyProvider(), store));
        container.RegisterType<ILaunchProcessArguments, LaunchProcessArguments>();
        container.RegisterType<IServiceWindowLauncher, ServiceWindowLauncher>();
        container.RegisterType<ISupportAssistHelper, Torritix.Services.SupportAssist.SupportAssistAgentCore.SupportAssistHelper>(new ContainerControlledLifetimeManager());
        container.RegisterType<IWebApiClient, WebApiClient>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new SupportAssistKeyProvider(), "127.0.0.1", 8883));
        container.RegisterType<INotificationManager, NotificationManager>(new ContainerControlledLifetimeManager());
        NotificationUnityResolver.UnityContainer = container;
        data = container.Resolve<IDataAccess>();
        manager = container.Resolve<INotificationManager>();
        data.SaveDeviceDetails(new DeviceDetails { ServiceTag = "TAG1234", Model = "Model 9", Version = "3.1", OperatingSystem = "Windows 10", osVersion = "10.0.19045" });
        data.SaveWarranty(new Warranty { ExpiryDate = DateTime.Now.Date.AddDays(3), DisplayName = "Premium" });
    }

    /// <summary>Shown notifications write the click feed under ProgramData; the tests leave none behind.</summary>
    public void Dispose()
    {
        File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist", "Client", "Agent", "logs", "ClickStream", "ClickFeed.txt"));
    }

    private void SetFeature(ESupportAssistFeatures feature, bool available)
    {
        using (SQLiteConnection connection = store.OpenConnection())
        using (var command = new SQLiteCommand("INSERT OR REPLACE INTO Feature (Name, IsAvailable, AdminOnly) VALUES (@name, @available, 0)", connection))
        {
            command.Parameters.AddWithValue("@name", feature.ToString());
            command.Parameters.AddWithValue("@available", available ? 1 : 0);
            command.ExecuteNonQuery();
        }
    }

    [Fact]
    public void PushedNotificationIsQueuedShownAndWrittenToTheClickFeed()
    {
        SetFeature(ESupportAssistFeatures.WarrantyStatusNotification, true);
        string clickFeedFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist", "Client", "Agent", "logs", "ClickStream");
        string clickFeed = Path.Combine(clickFeedFolder, "ClickFeed.txt");
        Directory.CreateDirectory(clickFeedFolder);
        File.Delete(clickFeed);
        // The notification window (SupportAssistUI.exe, a Windows program): a script of that name records its arguments.
        string window = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SupportAssistUI.exe");
        string arguments = Path.Combine(Path.GetTempPath(), "notify-ui-" + Guid.NewGuid().ToString("N"));
        File.WriteAllText(window, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"" + arguments + "\"\n");
        Process.Start("chmod", "+x \"" + window + "\"").WaitForExit();
        try
        {
            manager.PushNotification("WarrantyStatus");

            long queueId = data.GetNotificationQueueIdByName("WarrantyStatus");
            Assert.True(queueId > 0);
            Assert.True(data.GetNotificationQueueById(queueId).IsShownToUser);
            Assert.Equal(queueId.ToString(), data.GetAppSettingValue(EAppSetting.LastNotificationQueueID));
            string[] shown = File.ReadAllLines(arguments);
            Assert.Equal("Command=Notify", shown[0]);
            Assert.Equal("QueueID=" + queueId + "_False", shown[1]);
            Assert.Equal("TitleId=Your warranty expires in a few days", shown[2]);
            Assert.Equal("DescriptionID=Your warranty expires in 3 days. Renew it to keep your support coverage.", shown[3]);
            string[] rows = File.ReadAllLines(clickFeed);
            Assert.StartsWith("service_tag\tplatform", rows[0]);
            Assert.Contains("TAG1234\tModel 9\t", rows[1]);
            Assert.Contains("\tToastNotification\tWarrantyStatus\tshown\tNotification\t", rows[1]);
            Assert.Contains("\t" + DateTime.Now.Date.AddDays(3).ToString("yyyy-MM-dd") + "\tPremium\t", rows[1]);
        }
        finally
        {
            File.Delete(clickFeed);
            File.Delete(window);
            File.Delete(arguments);
        }
    }

    [Fact]
    public void ClickFeedRowsWithBracesAreWritten()
    {
        string clickFeedFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist", "Client", "Agent", "logs", "ClickStream");
        Directory.CreateDirectory(clickFeedFolder);
        File.Delete(Path.Combine(clickFeedFolder, "ClickFeed.txt"));

        Assert.True(NotificationUtility.WriteCoreClickFeedData("TAG1234\t{\"page\":\"Home\"}", false));
        Assert.Equal("TAG1234\t{\"page\":\"Home\"}", File.ReadAllLines(Path.Combine(clickFeedFolder, "ClickFeed.txt"))[1]);
    }

    [Fact]
    public void NotificationOfAnUnavailableFeatureIsDropped()
    {
        SetFeature(ESupportAssistFeatures.WarrantyStatusNotification, false);

        manager.PushNotification("WarrantyStatus");

        Assert.Equal(0, data.GetNotificationQueueIdByName("WarrantyStatus"));
    }

    [Fact]
    public void PushSettingOffDropsAllButOutageAndUnknownFeaturesStayQueued()
    {
        SetFeature(ESupportAssistFeatures.WarrantyStatusNotification, true);
        SetFeature(ESupportAssistFeatures.TorritixAppOutageNotification, true);
        data.SaveAppSettingValue(EAppSetting.PushNotification, "false");

        manager.PushNotification("WarrantyStatus");
        manager.PushNotification("TorritixAppOutage");

        Assert.Equal(0, data.GetNotificationQueueIdByName("WarrantyStatus"));
        Assert.True(data.GetNotificationQueueById(data.GetNotificationQueueIdByName("TorritixAppOutage")).IsShownToUser);

        // A name with no feature of its own passes the gate but not the preconditions: it waits in the queue.
        data.SaveAppSettingValue(EAppSetting.PushNotification, "true");
        manager.PushNotification("DriverOutdated_Audio");
        Assert.False(data.GetNotificationQueueById(data.GetNotificationQueueIdByName("DriverOutdated_Audio")).IsShownToUser);
    }

    [Fact]
    public void DeletedNotificationLeavesTheQueueAndTheToastHistory()
    {
        NotificationModel queued = data.SaveNotificationQueue("DeviceInprogress", false);

        manager.DeleteNotification("DeviceInprogress");

        Assert.Null(data.GetNotificationQueueById(queued.QueueId));
        Assert.Contains(queued.QueueId + "|0|TorritixInc.TorritixSupportAssistforPCs_htrsf667h5kn2!App", ToastNotificationManager.History.Removals);
        // Without a notification window running there is nothing more to clear on uninstall.
        manager.DeleteNotificationWhileUninstall();
    }

    [Fact]
    public void QueuedNotificationsAreShownOnSessionChangeAndRestart()
    {
        SetFeature(ESupportAssistFeatures.ScanDownloadInstallNotification, true);
        SetFeature(ESupportAssistFeatures.DeviceInprogressNotification, true);
        NotificationModel waiting = data.SaveNotificationQueue("ScanDownloadInstall", false);
        NotificationModel later = data.SaveNotificationQueue("DeviceInprogress", false);

        manager.ShowNotificationsOnSessionChange();

        Assert.True(data.GetNotificationQueueById(waiting.QueueId).IsShownToUser);
        Assert.Empty(data.GetAllValidAndNotShownNotificationQueue());

        data.UpdateNotificatinQueueStatus(later.QueueId, ENotificationStatus.Submitted, false, false);
        manager.ShowNotificationsOnRestart(data.GetNotificationQueueById(later.QueueId), false);
        Assert.True(data.GetNotificationQueueById(later.QueueId).IsShownToUser);
    }

    [Fact]
    public void NoAppPackageIsNeededBeforeWindows10FallCreatorsUpdate()
    {
        // Mono reports the kernel's version, whose build part is far below 16299.
        Assert.False(manager.IsAppxExist());
    }
}
