/*
 * Handles the migration-info stage on either PC. It reacts to lifecycle and pairing events and
 * answers init, drive-mapping, folder-tree and space-recalculation requests. The constructor
 * subscribes handlers to static events. On initialization the old PC clears and starts gathering
 * drive data, while on pairing the new PC asks the other side for drive names and drive info.
 * RunInit and RunRecalculateSpaceInformation then poll DriveInformationUtils once a second until
 * drive settings and a non-empty drive list appear, bounded by configurable wait limits. RunInit
 * also starts a background loop that reports DriveInformationUtils.Progress every five seconds
 * until a static flag or 100 percent stops it, and calls to RunRecalculateSpaceInformation are
 * serialized by two semaphores.
 */
using App.Registries;
using MimeLio.Common;
using MimeLio.MigrationInfo.In;
using MimeLio.MigrationInfo.Out;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CalvaDexController.Workers
{
    /// <summary>
    /// Instances subscribe to static event sources in the constructor. stopStatusMessages and
    /// lastSpaceInformationResponse are static, so every instance shares them, while each instance
    /// has its own two semaphores.
    /// </summary>
    public class MigrationInfoWorker : WorkerBase
    {
        /// <summary>
        /// Cached from EverythingSearchService.Instance in the constructor; the old-PC lifecycle
        /// handlers use this field, while the Run methods call the Instance property directly.
        /// </summary>
        private EverythingSearchService everythingUtility;
        /// <summary>
        /// Set false when RunInit starts and true when RunInit completes, fails or times out; the
        /// background SendStatusMessage loop reads it from another thread to know when to stop
        /// reporting.
        /// </summary>
        private static bool stopStatusMessages;
        /// <summary>
        /// Handed to callers of RunRecalculateSpaceInformation that arrive while another
        /// recalculation holds recalculateSemaphore. It is primed with
        /// AssetRegistry.SpaceInformationResponse at the start of each run and replaced with the
        /// new response only when a run reaches its end.
        /// </summary>
        private static RecalculateSpaceInformationResponse lastSpaceInformationResponse;
        /// <summary>
        /// Held for the whole body of a recalculation, so with a count of 1 at most one
        /// recalculation runs at a time; a count below 1 on entry tells a caller that one is
        /// already in progress.
        /// </summary>
        private SemaphoreSlim recalculateSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Held while a caller checks recalculateSemaphore.CurrentCount and then waits on it, so
        /// only one caller at a time is between that check and the wait. It is released as soon as
        /// recalculateSemaphore is acquired.
        /// </summary>
        private SemaphoreSlim entrySemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Each handler checks ConfigKeys.Instance.IsNewPC when its event fires, so the same worker
        /// serves either side of the migration.
        /// </summary>
        public MigrationInfoWorker()
        {
            everythingUtility = EverythingSearchService.Instance;
            LifecycleEvents.Initialized += OnCdmInitialized;
            LifecycleEvents.Stopping += OnCdmStopping;
            AppEvents.DevicePaired += OnDevicePaired;
            MigrationInfoEvents.PreparedOnSource += OnPreparedOnSource;
            AppEvents.NewPcChanged += OnNewPcChanged;
        }

        private static readonly ILogger log = LogManager.Instance.GetLogger(TextHolder.Text);
        /// <summary>Seconds to wait for the old PC's drive data (setting DriveInfoWaitSeconds).</summary>
        private static readonly int DriveInfoWaitLimit = WaitLimit("DriveInfoWaitSeconds", 300);
        /// <summary>Seconds to wait for the folder tree (setting FolderTreeWaitSeconds).</summary>
        private static readonly int FolderTreeWaitLimit = WaitLimit("FolderTreeWaitSeconds", 300);

        /// <summary>
        /// Reads an integer from the application's appSettings. A missing key or text that does not
        /// parse falls back, so "abc" gives 300 and "60" gives 60. A value of 0 is accepted:
        /// RunInit then throws 2601 after one failed check, RunFolderTreeDetails throws 2606 after
        /// one sleep, and the recalculation wait runs zero times and reports 2607.
        /// </summary>
        private static int WaitLimit(string key, int fallback)
        {
            int value;
            return int.TryParse(System.Configuration.ConfigurationManager.AppSettings[key], out value) ? value : fallback;
        }
        /// <summary>
        /// Passed with every log call so that entries are attributed to this worker.
        /// </summary>
        private static readonly Type loggingType = typeof(MigrationInfoWorker);
        private void OnNewPcChanged(bool isNewPc)
        {
            MigrationInfoEvents.SetNewPc(isNewPc);
        }

        /// <summary>
        /// Relays the PreparedOnSource payload to ConnectionStatusNotifier together with the
        /// current MigrationItemHolder.Items; no state on this worker changes.
        /// </summary>
        private void OnPreparedOnSource(PreparedOnSource preparedOnSource)
        {
            log.Info(loggingType, "Received Migration Info Prepared event.Sending PreparedOnSource");
            ConnectionStatusNotifier.Instance.Send(preparedOnSource, null, null, MigrationItemHolder.Items);
        }

        private void OnDevicePaired(bool isNewPc)
        {
            log.Info(loggingType, "MigrationInfoWorker Start: CalvaDexLifecycleEvents_DevicePaired");
            log.Info(loggingType, "Received device paired event. New PC: " + isNewPc.ToString(CultureInfo.InvariantCulture));

            // Registration and the pairing update happen on both PCs; only the branch below
            // depends on the role.
            MigrationInfoEvents.RegisterCallbacks();
            DevicePairedUtil.UpdatePairing(isNewPc);
            // Only on the new PC; in that case the Everything utility is acquired here
            // and later released by RunInit.
            if (ConfigKeys.Instance.IsNewPC)
            {
                log.InfoFormat(loggingType, "Sending DriveNameRequestPacket.", new object[0]);
                EverythingSearchService.Instance.OpenShell();
                // The packet is handed to SecureNetworkTransport.ShutDown, the same call the Run
                // methods use to send their MigrationInfoPrepared packets. The drive-info request
                // tagged "MigrationInfo" follows it.
                SecureNetworkTransport.Instance.ShutDown(new CalvaDex.Packets.MigrationInfo.DriveNameRequestPacket(), false);

                log.InfoFormat(loggingType, "Sending DriveInfoRequestPacket for MigrationInfo.", new object[0]);
                MigrationInfoEvents.SendDriveInfoRequest(true, "MigrationInfo");
            }

            log.Info(loggingType, "MigrationInfoWorker Complete: CalvaDexLifecycleEvents_DevicePaired");
        }

        private void OnCdmStopping()
        {
            // The Everything utility is stopped only on the old PC, the same case
            // in which OnCdmInitialized starts it.
            if (!ConfigKeys.Instance.IsNewPC)
            {
                try
                {
                    // Any exception is logged and swallowed so that stopping continues.
                    everythingUtility.Refresh();
                }
                catch (Exception ex)
                {
                    log.Error(loggingType, "Error occured while stopping everything utility ", ex);
                }
            }
        }

        private void OnCdmInitialized()
        {
            log.Info(loggingType, "Received CDM Initialized event.");

            // A validation failure is reported as an error Details carrying the exception's
            // ErrorCode and Message, but it does not end the handler; the role-specific setup and
            // checks below still run.
            try
            {
                EverythingSearchService.Instance.ValidateEverything();
            }
            catch (CdmException uncaught)
            {
                CdmMessaging.Error.Details details = new CdmMessaging.Error.Details();
                details.FailureCode = uncaught.ErrorCode;
                details.Description = uncaught.Message;
                ConnectionStatusNotifier.Instance.Send(details, null, null, MigrationItemHolder.Items);
            }

            if (!ConfigKeys.Instance.IsNewPC)
            {
                log.Info(loggingType, "Trying to update the Everything.ini file for non ntfs/refs volumes on Old PC");
                try
                {
                    // A failed Reset is only logged at Info level, and the old PC still goes on to
                    // open the shell.
                    everythingUtility.Reset();
                }
                catch (Exception ex)
                {
                    log.InfoFormat(loggingType, "Updation of Initialization file failed on Old PC due to exception={0}", ex);
                }

                log.Info(loggingType, "Starting Everything utility on Old PC");
                // The returned Process is kept only in a local; OnCdmStopping later acts through
                // everythingUtility, not through this handle.
                Process everythingProcess = everythingUtility.OpenShell();
            }

            log.Info(loggingType, "Checking if Another TorritixDataManager is running");

            // An orphan instance produces error code 2961 for the other side but, like the
            // validation failure, does not stop the remaining checks.
            if (ProcessChecker.IsOrphanInstanceRunning())
            {
                log.Error(loggingType, "Found Another TorritixDataManager running");

                CdmMessaging.Error.Details details = new CdmMessaging.Error.Details();
                details.FailureCode = 2961;
                details.Description = "TorritixDataManager process Running without a parent, please kill it to proceed";

                ConnectionStatusNotifier.Instance.Send(details, null, null, MigrationItemHolder.Items);
            }

            log.Info(loggingType, "Valid OS Check");
            // A failed pre-check does not return early. PreCheckWorker.SendPreCheckResponse
            // reports it, and drive gathering on the old PC still proceeds.
            if (!new MigrationService().RunPreCheck(ConfigKeys.Instance.IsNewPC).PreCheckSuccess)
            {
                log.Info(loggingType, "Found Unssupported OS version, sending message to CORE");
                PreCheckWorker.SendPreCheckResponse();
            }

            if (!ConfigKeys.Instance.IsNewPC)
            {
                DriveInformationUtils.ClearAllDrives();
                try
                {
                    // The task is not awaited, so the handler returns while gathering may continue
                    // in the background. An exception thrown by the call itself is reported: a
                    // CdmException as it is, anything else as code 2604.
                    Task gatherTask = DriveInformationUtils.GatherDriveDataOldPC(true);
                }
                catch (CdmException e)
                {
                    log.Error(loggingType, "Gathering drive data on old PC due exception = " + e.Message);
                    SecureNetworkTransport.Instance?.ReportError(e);
                }
                catch (Exception e)
                {
                    log.Error(loggingType, "Gathering drive data on old PC due exception = " + e.Message);
                    SecureNetworkTransport.Instance?.ReportError(new CdmException(2604, false, new string[0]));
                }

            }
        }

        public MigrationMessage RunStatus(MigrationMessage message)
        {
            return null;
        }

        /// <summary>
        /// Builds the Details reply for an Init request; a null message yields an empty Details.
        /// The parts to fill are chosen by names in init.Details. Progress reaches 10 after user
        /// accounts, 20 after user settings and 100 when done, and each step adds its 10 even if
        /// that part was not requested. Success and stop paths call
        /// EverythingSearchService.Instance.Refresh, and any exception also does so and stops the
        /// status loop before it is rethrown.
        /// </summary>
        public Details RunInit(MigrationMessage message)
        {
            try
            {
                Details retValue = new Details();
                if (null != message)
                {
                    Init init = InitCaster.CastToInit(message);

                    MigrationLogger.SetUpgradingState(MigrationCommon.StepStatus.Ready.ToString());
                    MigrationLogger.SetMigrationStatus(MigrationCommon.NewPCMigrationStatus.InProgress.ToString());

                    log.Info(loggingType, "Execution of RunDetails started");
                    stopStatusMessages = false;
                    DriveInformationUtils.Progress = 0;
                    // The status loop runs on a thread-pool task that is not awaited, so it
                    // reports while the work below goes on. It ends by itself once
                    // stopStatusMessages is set or progress reaches 100.
                    Task statusTask = Task.Run(new Action(SendStatusMessageSafely));
                    if (init.Details.Contains("UserAccounts"))
                    {
                        retValue.UserAccounts = new List<UserAccountDetails>();
                        // Only profiles flagged as the logged-in user are returned, each marked
                        // Selected; with no such profile the list is empty rather than null.
                        retValue.UserAccounts = CompatibilityMigrator.Instance.GetUserProfiles().Where(item => item.LoggedinUser).Select(item =>
                        {
                            UserAccountDetails account = new UserAccountDetails();
                            account.DisplayName = item.DisplayName;
                            account.AccountPicture = item.AccountPicture;
                            account.LoggedInUser = item.LoggedinUser;
                            account.ProfileId = item.Id;
                            account.UserHomeLocation = item.UserHomeLocation;
                            account.Selected = true;
                            return account;
                        }).ToList();
                        log.Info(loggingType, "Fetched UserAccounts");
                    }
                    DriveInformationUtils.Progress += 10;

                    if (init.Details.Contains("UserSettings"))
                    {
                        List<UserSettingDetails> userSettings = new List<UserSettingDetails>();
                        UserSettingDetails userSetting = new UserSettingDetails();
                        // First throws if no profile is the logged-in user, so
                        // UserSettings needs at least one such account.
                        userSetting.ProfileId = CompatibilityMigrator.Instance.GetUserProfiles().Where(item => item.LoggedinUser).Select(item => item.Id).First().ToString(CultureInfo.InvariantCulture);
                        userSetting.Settings = SettingsLocation.GetPath();
                        userSettings.Add(userSetting);
                        retValue.UserSettings = userSettings;
                        log.Info(loggingType, "Fetched UserSettings");
                    }
                    DriveInformationUtils.Progress += 10;

                    // tryCount counts failed one-second checks, and messages are logged only on
                    // tries 0, 10, 20 and so on to keep the log short. The four checks run in
                    // order, so only the first missing piece is reported. This wait happens for
                    // every Init request, even one that asks for neither DriveSpaceInfo nor
                    // DriveMapping, and a stop request ends it without an error.
                    int tryCount = 0;
                    while (!MilestoneRegistry.IsMigrationToBeStopped())
                    {
                        bool validDrives = true;
                        if (DriveInformationUtils.DriveSettingsInstance == null)
                        {
                            if (tryCount % 10 == 0)
                                log.Info(loggingType, "Waiting for MigrationInfo: DriveSpaceInfo is null");
                            validDrives = false;
                        }
                        else if (DriveInformationUtils.DriveList == null)
                        {
                            if (tryCount % 10 == 0)
                                log.Info(loggingType, "Waiting for MigrationInfo: DriveMappingInfo is null");
                            validDrives = false;
                        }
                        else if (DriveInformationUtils.DriveSettingsInstance.IndividualDriveInfoNewPC == null)
                        {
                            if (tryCount % 10 == 0)
                                log.Info(loggingType, "Waiting for MigrationInfo: DriveSpaceInfo.IndividualDriveInfoNewPC is null");
                            validDrives = false;
                        }
                        else if (DriveInformationUtils.DriveList.Count == 0)
                        {
                            if (tryCount % 10 == 0)
                                log.Info(loggingType, "Waiting for MigrationInfo: DriveMappingInfo count is zero");
                            validDrives = false;
                        }

                        if (validDrives)
                            break;

                        // Blocks the calling thread for one second per try; with the default limit
                        // of 300, a request that never sees drive data fails after about five
                        // minutes.
                        Task.Delay(1000).Wait();
                        tryCount++;
                        // After the DriveInfoWaitLimit the status loop is stopped before throwing
                        // 2601, so progress messages do not outlive the failed request.
                        if (tryCount >= DriveInfoWaitLimit)
                        {
                            stopStatusMessages = true;
                            // old pc source drives gathering has taken too long to complete, exit with error
                            throw new CdmException(2601, false, new string[0]);
                        }
                    }
                    // Reads the shared DriveInformationUtils values, which the wait above found
                    // non-null unless a stop ended it.
                    if (init.Details.Contains("DriveSpaceInfo"))
                    {
                        retValue.DriveSpaceInfo = DriveInformationUtils.DriveSettingsInstance;
                        log.Info(loggingType, "Fetched DriveSpaceInfo");
                    }
                    if (init.Details.Contains("DriveMapping"))
                    {
                        retValue.DriveMapping = DriveInformationUtils.DriveList;
                        log.Info(loggingType, "Fetched DriveMapping");
                    }
                    if (init.Details.Contains("UserSettings"))
                    {
                        // UserSettings[0] is the single entry added above, and its Settings came
                        // from SettingsLocation.GetPath(). A null path marks both migration states
                        // Failed and throws 2600.
                        if (null == retValue.UserSettings[0].Settings)
                        {
                            MigrationLogger.SetUpgradingState(MigrationCommon.StepStatus.Failed.ToString());
                            MigrationLogger.SetMigrationStatus(MigrationCommon.NewPCMigrationStatus.Failed.ToString());
                            stopStatusMessages = true;
                            log.Info(loggingType, "Execution of RunDetails completed");
                            throw new CdmException(2600, false, new string[0]);
                        }
                    }
                    // On success, progress is forced to 100 and a final Status with CurrValue 100
                    // of MaxValue 100 is sent here. stopStatusMessages is set too, so the
                    // background loop exits before it sends again. MigrationInfoPrepared follows,
                    // and the status moves from Processed to Ready.
                    if (!MilestoneRegistry.IsMigrationToBeStopped())
                    {
                        MigrationLogger.SetUpgradingState(MigrationCommon.StepStatus.Completed.ToString());
                        MigrationLogger.SetMigrationStatus(MigrationCommon.NewPCMigrationStatus.Processed.ToString());
                        log.Info(loggingType, "Execution of RunDetails completed");
                        DriveInformationUtils.Progress = 100;
                        stopStatusMessages = true;
                        MimeLio.MigrationInfo.Out.Status p = new MimeLio.MigrationInfo.Out.Status();
                        p.JobID = ConfigKeys.Instance.MigrationInfoJobId;
                        CdmMessages.ProgressInfo state = new CdmMessages.ProgressInfo();
                        state.CurrValue = 100;
                        state.MaxValue = 100;
                        ConnectionStatusNotifier.Instance.Send(p, null, state, MigrationItemHolder.Items);
                        SecureNetworkTransport.Instance.ShutDown(new CalvaDex.Packets.MigrationInfo.MigrationInfoPrepared(), false);

                        MigrationLogger.SetMigrationStatus(MigrationCommon.NewPCMigrationStatus.Ready.ToString());
                    }
                    else
                    {
                        // When a stop was seen, ChartRegistry.Details is returned in place of the
                        // partly filled retValue.
                        if (MilestoneRegistry.IsMigrationToBeStopped())
                        {
                            log.Info(loggingType, "Returning null as stop sent");
                            EverythingSearchService.Instance.Refresh();
                            return ChartRegistry.Details;
                        }
                        log.Info(loggingType, "Terminate sent on old PC");
                        throw new CdmException(2601, "Terminate sent on old PC", false, new string[0]);
                    }
                }
                EverythingSearchService.Instance.Refresh();
                return retValue;
            }
            catch (Exception)
            {
                EverythingSearchService.Instance.Refresh();
                stopStatusMessages = true;
                throw;
            }
        }

        /// <summary>
        /// A null message is ignored. Otherwise the cast message's DriveMapping is passed to
        /// DriveInformationUtils.EditDriveMapping. The method returns null either way.
        /// </summary>
        public MigrationMessage RunSetDriveMapping(MigrationMessage message)
        {
            if (null != message)
            {
                log.Info(loggingType, "Execution of RunSetDriveMapping");
                DriveInformationUtils.EditDriveMapping(SetDriveMappingCaster.CastToSetDriveMapping(message).DriveMapping);
                log.Info(loggingType, "DriveMapping from SetDriveMapping message sent to DriveInformationUtils");
            }

            return null;
        }


        /// <summary>
        /// Run folder tree details
        /// </summary>
        public FolderTreeDetailsResponse RunFolderTreeDetails(MigrationMessage message)
        {
            // A null message returns this empty response.
            FolderTreeDetailsResponse retValue = new FolderTreeDetailsResponse();
            if (null != message)
            {
                FolderTreeDetails folderTree = FolderTreeDetailsCaster.CastToFolderTreeDetails(message);
                MigrationLogger.SetMigrationStatus(MigrationCommon.NewPCMigrationStatus.FolderMigrationInProgress.ToString());
                // The request is issued once. The loop then polls once a second until
                // FolderTreeCollector holds as many trees as root directories were asked for; for
                // example, three roots are complete when FolderTreeDetails.Count reaches 3.
                FolderTreeCollector.RequestFolderInformation(folderTree.RootDirectory);
                int tryCount = 0;
                while (folderTree.RootDirectory.Count != FolderTreeCollector.FolderTreeDetails.Count)
                {
                    // A stop ends polling early and leads to the null return below.
                    if (MilestoneRegistry.IsMigrationToBeStopped())
                        break;

                    // RequestState 2952 is checked on each pass and raised at once as an
                    // access-denied error, without waiting for the limit.
                    if (FolderTreeCollector.RequestState == 2952)
                    {
                        throw new CdmException(2952, "Access Denied to folder", false, new string[0]);
                    }

                    Thread.Sleep(1000);
                    tryCount++;
                    // Timing out after the FolderTreeWaitLimit throws 2606; unlike
                    // RunRecalculateSpaceInformation it throws rather than reporting.
                    if (tryCount >= FolderTreeWaitLimit)
                        throw new CdmException(2606, false, new string[0]);
                }

                if (!MilestoneRegistry.IsMigrationToBeStopped())
                {
                    log.Info(loggingType, "Execution of FolderTreeDetailsResponse started");
                    // Each collected tree becomes a DirectoryDetails whose size is the sum of its
                    // entries' TotalFileSize. Entries whose path ends in a backslash are reported
                    // as Folder and all others as File. For example, "C:\Docs\" with 400 bytes and
                    // "C:\a.txt" with 100 bytes give a root size of 500, one folder and one file.
                    retValue.FolderTreeInfo = FolderTreeCollector.FolderTreeDetails.Select(tree => new App.Markers.DirectoryDetails
                    {
                        RootDirectory = tree.Path,
                        SizeInBytes = tree.FolderDetails.Sum(entry => entry.TotalFileSize),
                        FolderDetails = tree.FolderDetails.Select(entry => entry.Path.EndsWith("\\", StringComparison.Ordinal)
                            ? new App.Markers.FolderInfo { Folder = entry.Path, SizeInBytes = entry.TotalFileSize }
                            : new App.Markers.FolderInfo { File = entry.Path, SizeInBytes = entry.TotalFileSize }).ToList()
                    }).ToList();
                    MigrationLogger.SetMigrationStatus(MigrationCommon.NewPCMigrationStatus.FolderMigrationComplete.ToString());
                    log.Info(loggingType, "Execution of FolderTreeDetailsResponse Completed");
                }
                else
                {
                    if (MilestoneRegistry.IsMigrationToBeStopped())
                    {
                        log.Info(loggingType, "Returning null as stop sent");
                        return null;
                    }
                    log.Info(loggingType, "Terminate sent on old PC");
                    throw new CdmException(2606, "Terminate sent on old PC", false, new string[0]);
                }
            }
            return retValue;
        }

        /// <summary>
        /// Answers a RecalculateSpaceInformation request. OpenShell runs before the semaphores, and
        /// the finally block calls Refresh, sends a MigrationInfoPrepared packet with Purpose
        /// "RecalculateSpaceInfo" and releases recalculateSemaphore. Every caller goes through
        /// these steps, including one that only returns the stored result. Error paths report
        /// through ReportError and return AssetRegistry.SpaceInformationResponse instead of
        /// throwing.
        /// </summary>
        public RecalculateSpaceInformationResponse RunRecalculateSpaceInformation(MigrationMessage message)
        {
            RecalculateSpaceInformationResponse retValue = new RecalculateSpaceInformationResponse();
            EverythingSearchService.Instance.OpenShell();

            bool lockTaken = false;
            entrySemaphore.Wait();
            // A count below 1 means another recalculation holds recalculateSemaphore. This caller
            // still waits for it, then returns the stored lastSpaceInformationResponse instead of
            // recalculating. For example, caller B arrives while A runs, blocks here while holding
            // entrySemaphore, and gets A's stored response once A finishes.
            if (recalculateSemaphore.CurrentCount < 1)
            {
                lockTaken = true;
            }
            recalculateSemaphore.Wait();
            try
            {
                // entrySemaphore is released only after recalculateSemaphore is acquired, so the
                // next queued caller makes its own count check afterwards.
                int entryReleaseCount = entrySemaphore.Release();
                if (lockTaken)
                {
                    return lastSpaceInformationResponse;
                }
                // If this run leaves by one of the early returns, waiting callers receive
                // AssetRegistry.SpaceInformationResponse, because only the end of the method
                // stores retValue.
                lastSpaceInformationResponse = AssetRegistry.SpaceInformationResponse;
                if (null != message)
                {
                    // If a stop is already flagged, the recalculation and the drive wait are
                    // skipped and control falls through to the log line and the stop check after
                    // it.
                    if (!MilestoneRegistry.IsMigrationToBeStopped())
                    {
                        MigrationLogger.SetMigrationStatus(MigrationCommon.NewPCMigrationStatus.MigrationInfoReceived.ToString());
                        RecalculateSpaceInformation recalculateSpaceInformation = SpaceInfoCaster.CastToSpaceInfo(message);
                        try
                        {
                            // A CdmException from Recalculate is reported as it is, and any other
                            // exception is reported as code 2607. Either way the shared
                            // AssetRegistry response is returned and the wait below is skipped.
                            DriveInformationUtils.Recalculate(recalculateSpaceInformation.ReScanDrives, recalculateSpaceInformation.SelectedCommonFiles, recalculateSpaceInformation.DeselectedCommonFiles, recalculateSpaceInformation.DriveMapping);
                        }
                        catch (CdmException ex)
                        {
                            SecureNetworkTransport.Instance?.ReportError(ex);
                            return AssetRegistry.SpaceInformationResponse;
                        }
                        catch
                        {
                            SecureNetworkTransport.Instance?.ReportError(new CdmException(2607, false, new string[0]));
                            return AssetRegistry.SpaceInformationResponse;
                        }
                        var x = 0;
                        bool drivesReady = false;
                        // Polls about once a second up to DriveInfoWaitLimit; unlike
                        // RunInit this does not throw on timeout but reports error 2607 and
                        // returns the shared response.
                        while (x < DriveInfoWaitLimit)
                        {
                            // A stop counts as ready so that no timeout error is reported; the
                            // branch below then returns the shared response.
                            if (MilestoneRegistry.IsMigrationToBeStopped())
                            {
                                drivesReady = true;
                                break;
                            }
                            bool validDrives = true;
                            if (DriveInformationUtils.DriveSettingsInstance == null)
                            {
                                if (x % 10 == 0)
                                    log.Info(loggingType, "Waiting for MigrationInfo: DriveSpaceInfo is null");
                                else
                                    log.Debug(loggingType, "Waiting for MigrationInfo: DriveSpaceInfo is null");
                                validDrives = false;
                            }
                            else if (DriveInformationUtils.DriveList == null)
                            {
                                if (x % 10 == 0)
                                    log.Info(loggingType, "Waiting for MigrationInfo: DriveMappingInfo is null");
                                else
                                    log.Debug(loggingType, "Waiting for MigrationInfo: DriveMappingInfo is null");
                                validDrives = false;
                            }
                            else if (DriveInformationUtils.DriveSettingsInstance.IndividualDriveInfoNewPC == null)
                            {
                                if (x % 10 == 0)
                                    log.Info(loggingType, "Waiting for MigrationInfo: DriveSpaceInfo.IndividualDriveInfoNewPC is null");
                                else
                                    log.Debug(loggingType, "Waiting for MigrationInfo: DriveSpaceInfo.IndividualDriveInfoNewPC is null");
                                validDrives = false;
                            }
                            else if (DriveInformationUtils.DriveList.Count == 0)
                            {
                                if (x % 10 == 0)
                                    log.Info(loggingType, "Waiting for MigrationInfo: DriveSpaceInfo.Count is null");
                                else
                                    log.Debug(loggingType, "Waiting for MigrationInfo: DriveSpaceInfo.Count is null");
                                validDrives = false;
                            }

                            if (validDrives)
                            {
                                drivesReady = true;
                                break;
                            }

                            Task.Delay(1000).Wait();
                            x++;
                        }
                        if (!drivesReady)
                        {
                            SecureNetworkTransport.Instance?.ReportError(new CdmException(2607, false, new string[0]));
                            return AssetRegistry.SpaceInformationResponse;
                        }
                        if (!MilestoneRegistry.IsMigrationToBeStopped())
                        {
                            retValue.DriveSpaceInfo = DriveInformationUtils.DriveSettingsInstance;
                            retValue.DriveSpaceInfo.IndividualDriveInfoOldPC.ForEach(drive =>
                            {
                                // Negative values in the old-PC drive list are clamped to zero
                                // before sending. For example, a SpaceNeededForMigrationInBytes of
                                // -4096 becomes 0 and 2048 stays 2048; DuplicateSizeInBytes gets
                                // the same treatment.
                                drive.SpaceNeededForMigrationInBytes = drive.SpaceNeededForMigrationInBytes >= 0L ? drive.SpaceNeededForMigrationInBytes : 0L;
                                drive.DuplicateSizeInBytes = drive.DuplicateSizeInBytes < 0L ? 0L : drive.DuplicateSizeInBytes;
                            });
                            retValue.DriveMapping = DriveInformationUtils.DriveList;
                            MigrationLogger.SetMigrationStatus(MigrationCommon.NewPCMigrationStatus.DiskSpaceCheckIsDone.ToString());
                        }
                        else
                        {
                            if (MilestoneRegistry.IsMigrationToBeStopped())
                            {
                                log.Info(loggingType, "Returning null as stop sent");
                                return AssetRegistry.SpaceInformationResponse;
                            }
                            log.Info(loggingType, "Migration terminated on old PC");
                            SecureNetworkTransport.Instance?.ReportError(new CdmException(2607, "Terminate sent on old PC/ Stop sent on New PC", false, new string[0]));
                            return AssetRegistry.SpaceInformationResponse;
                        }
                    }
                }
                // The logged total is summed from DriveInformationUtils.DriveSettingsInstance
                // rather than retValue and leaves out Removable drives. Drives needing 100 and 50
                // bytes plus a removable one needing 30 log 150. This line also runs when the
                // message was null.
                log.Info(loggingType, "old pc transfer size total = " + DriveInformationUtils.DriveSettingsInstance.IndividualDriveInfoOldPC.Where(drive => drive.DriveType != PCDriveType.Removable).Sum(drive => drive.SpaceNeededForMigrationInBytes));
                // Stored before the stop check, so callers waiting on this run receive retValue
                // even when this caller returns the shared response.
                lastSpaceInformationResponse = retValue;
                if (MilestoneRegistry.IsMigrationToBeStopped())
                {
                    return AssetRegistry.SpaceInformationResponse;
                }
                return retValue;
            }
            finally
            {
                EverythingSearchService.Instance.Refresh();
                CalvaDex.Packets.MigrationInfo.MigrationInfoPrepared migrationInfoPrepared = new CalvaDex.Packets.MigrationInfo.MigrationInfoPrepared();
                migrationInfoPrepared.Purpose = "RecalculateSpaceInfo";
                SecureNetworkTransport.Instance.ShutDown(migrationInfoPrepared, false);
                // Released in finally so that an exception or an early return never leaves later
                // callers blocked.
                int releaseCount = recalculateSemaphore.Release();
            }

        }

        /// <summary>
        /// Sends progress every five seconds while paired and no stop is flagged;
        /// while the connection is reported lost it only logs and keeps waiting.
        /// </summary>
        private void SendStatusMessage()
        {
            log.Info(loggingType, "Start: SendStatusMessage");
            // While the connection is reported lost, the progress and stop-flag checks are
            // skipped, so the loop only waits five seconds at a time until reconnection, unpairing
            // or a stop.
            while (ConfigKeys.Instance.IsPaired && !MilestoneRegistry.IsMigrationToBeStopped())
            {
                if (!ConfigKeys.Instance.IsConnectionLost)
                {
                    MimeLio.MigrationInfo.Out.Status p = new MimeLio.MigrationInfo.Out.Status();
                    p.JobID = ConfigKeys.Instance.MigrationInfoJobId;

                    CdmMessages.ProgressInfo state = new CdmMessages.ProgressInfo();
                    state.CurrValue = DriveInformationUtils.Progress;

                    // The exit check comes before the send. Once RunInit sets stopStatusMessages
                    // or Progress reaches 100, no further status goes out, and the loop notices
                    // within one five-second delay.
                    if (state.CurrValue >= 100 || stopStatusMessages)
                        break;

                    ConnectionStatusNotifier.Instance.Send(p, null, state, MigrationItemHolder.Items);
                }
                else
                {
                    log.Warn(loggingType, "Connection Broken, stopping migration info status until reconnection");
                }

                Task.Delay(5000).Wait();
            }
            log.Info(loggingType, "End: SendStatusMessage");
        }

        /// <summary>
        /// This wrapper is the action given to Task.Run, so an exception from the status loop is
        /// passed to ReportError instead of staying unobserved in the ignored task. When
        /// SecureNetworkTransport.Instance is null, the exception is dropped.
        /// </summary>
        private void SendStatusMessageSafely()
        {
            try
            {
                SendStatusMessage();
            }
            catch (Exception exp)
            {
                SecureNetworkTransport channel = SecureNetworkTransport.Instance;
                channel?.ReportError(exp);
            }
        }
    }
}
