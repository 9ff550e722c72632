/*
 * Answers two kinds of drive request with reply packets built from drive data held in the
 * DriveChecks statics. When the purpose is RecalculateSpaceInfo, the drive-info handler takes its
 * list from cachedNetworkDrives after a fresh gather; otherwise it uses the lazily filled
 * cachedDrives. It then waits on driveLookup when contents are requested. Both handlers pass the
 * reply to the current connection, return it, and turn unexpected errors into CdmException.
 */
namespace Migration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;


    using Shared;

    using App.DataTransfer;

    using CdmMessaging;

    using CalvaDex.Packets.MigrationInfo;


    public static partial class DriveChecks
    {
        #region Packet Processing
        /// <summary>
        /// Answers a drive-info request: builds the reply, sends it over the messaging server if
        /// one is present, and also returns it. Any failure that is not already a
        /// CdmException is logged and rethrown as CdmException 2604.
        /// </summary>
        public static async Task<DriveInfoPacket> HandleDriveInforRequestPacket(DriveInfoRequestPacket driveInfoRequestPacket)
        {
            logger.LogInfo(logSource, "Start Implementation: HandleDriveInforRequestPacket");
            try
            {
                if (driveInfoRequestPacket == null)
                {
                    // Because this throw sits inside the try, the caller never sees
                    // ArgumentNullException; the general catch below logs it and rethrows it as
                    // CdmException.
                    throw new ArgumentNullException("driveInfoRequestPacket");
                }

                var driveInfoPacket = new DriveInfoPacket();
                List<DriveData> allTexts;
                // The comparison is case-sensitive, and a null Purpose compares unequal, so it
                // takes the cached-drive branch.
                if (string.Equals("RecalculateSpaceInfo", driveInfoRequestPacket.Purpose, StringComparison.InvariantCulture))
                {
                    logger.LogInfo(
                        logSource,
                        "RecalculateSpaceInfo requested. Clearing allDrives.");
                    // Both clears run before GatherDriveDataOldPC is awaited, and the request's
                    // SendContent flag is passed through to that gather.
                    ClearAllDrives();
                    EverythingSearchService.Instance.InvalidateEverythingCache2();
                    logger.LogInfo(logSource, "Calling Gather Drive data");
                    // ConfigureAwait(true) resumes on the captured context, while the retry below
                    // uses false and may resume on a pool thread.
                    await GatherDriveDataOldPC(driveInfoRequestPacket.SendContent).ConfigureAwait(true);
                    // If the first mapping left cachedNetworkDrives null, mapping runs once more.
                    // A second null would make the ToList call below throw, which surfaces as
                    // CdmException 2604.
                    if (cachedNetworkDrives == null)
                    {
                        await GatherDriveDataOldPC(driveInfoRequestPacket.SendContent).ConfigureAwait(false);
                    }

                    // ToList copies the sequence, so the packet gets its own list rather than the
                    // shared cache.
                    allTexts = cachedNetworkDrives.ToList();
                }
                else
                {
                    if (cachedDrives == null)
                    {
                        // cachedDrives is filled once and reused by later requests of other
                        // purposes; this branch never refreshes it.
                        cachedDrives = FetchDriveInfoList(false);
                    }

                    allTexts = cachedDrives.ToList();
                }

                if (driveInfoRequestPacket.SendContent)
                {
                    // Blocks the thread, polling every 500 ms, until driveLookup exists and, if
                    // drives were found, holds allTexts.Count minus refreshCounter entries. For
                    // example, 5 drives with refreshCounter 1 waits for 4 entries. With an empty
                    // drive list, only a non-null driveLookup is needed.
                    while (driveLookup == null || (allTexts.Count > 0 && driveLookup != null && driveLookup.Count != allTexts.Count - refreshCounter))
                    {
                        Thread.Sleep(500);
                    }

                    logger.LogInfo(logSource, "Setting Level 1 Content information for all drives");
                    driveInfoPacket.DrivesLevel1Contents = driveLookup;
                    logger.LogInfo(logSource, "Count of Drives level 1 contents = " + driveLookup.Count);
                    logger.LogInfo(logSource, "Setting drive information");
                    driveInfoPacket.IsSetDriveLevel1Contents = true;
                }

                logger.LogInfo(logSource, "Setting drive information");
                driveInfoPacket.DrivesInformation = allTexts;
                // The request's Purpose is echoed so the reply carries the same value the
                // requester sent.
                driveInfoPacket.Purpose = driveInfoRequestPacket.Purpose;
                logger.LogInfo(logSource, "Setting User home location system excluded paths");
                var homeLocationSystemExcludedPaths = GetHomeLocationSystemExcludedPaths();
                // When the home-location list is non-empty, it is fetched a second time and that
                // result is stored; a null or empty list falls back to
                // DeDuplicationSystemExcludedPaths.
                driveInfoPacket.UserHomeLocationSystemExclusions = homeLocationSystemExcludedPaths != null && homeLocationSystemExcludedPaths.Count > 0 ? GetHomeLocationSystemExcludedPaths() : DeDuplicationSystemExcludedPaths();
                logger.LogInfo(logSource, "Sending DriveWithContentInfo packet");
                // The null-conditional skips the hand-off when GetConnection returns null, yet the
                // packet is still returned.
                RoutePolicy.GetConnection()?.ShutDown(driveInfoPacket, false);
                logger.LogInfo(logSource, "End Implementation: HandleDriveInforRequestPacket");
                return driveInfoPacket;
            }
            catch (CdmException ex)
            {
                logger.LogExceptionWithCustomMessage(logSource, "Processing drive information request failed due to Exception={0}. StackTrace: {1}", MigrationEvents.GetFullExceptionMessage(ex), ex.StackTrace);
                throw;
            }
            catch (Exception e)
            {
                logger.LogExceptionWithCustomMessage(logSource, "Processing drive information request failed due to Exception={0}. StackTrace: {1}", MigrationEvents.GetFullExceptionMessage(e), e.StackTrace);
                throw new CdmException((int)ErrorTypes.GatherOldPCDriveInformationFailed, false);
            }
        }

        /// <summary>
        /// Builds a drive-name reply from a fresh FetchDriveInfoList(false) call, bypassing
        /// cachedDrives, plus the user home folder. It has no await, so all work finishes before
        /// the task is returned; errors are handled as in the drive-info handler.
        /// </summary>
        public static async Task<DriveNamePacket> HandleDriveNameRequestPacket(DriveNameRequestPacket driveNameRequestPacket)
        {
            logger.LogInfo(logSource, "Start Implementation: HandleDriveNameRequestPacket");
            try
            {
                if (driveNameRequestPacket == null)
                {
                    throw new ArgumentNullException("driveNameRequestPacket");
                }

                var driveNamePacket = new DriveNamePacket();
                logger.LogInfo(logSource, "Setting drive names");
                driveNamePacket.DrivesInformation = FetchDriveInfoList(false);
                logger.LogInfo(logSource, "Setting OldPCLoggedInUserHomeLocation");
                driveNamePacket.OldPCLoggedInUserLocation = AccountPictureHelper.GetUserHomeFolder();
                logger.LogInfo(logSource, "Sending DriveWithContentInfo packet");
                RoutePolicy.GetConnection()?.ShutDown(driveNamePacket, false);
                logger.LogInfo(logSource, "End Implementation: HandleDriveNameRequestPacket");
                return driveNamePacket;
            }
            catch (CdmException e)
            {
                logger.LogExceptionWithCustomMessage(logSource, "Processing drive name request failed due to Exception={0}. StackTrace: {1}", MigrationEvents.GetFullExceptionMessage(e), e.StackTrace);
                throw;
            }
            catch (Exception e)
            {
                logger.LogExceptionWithCustomMessage(logSource, "Processing drive name request failed due to Exception={0}. StackTrace: {1}", MigrationEvents.GetFullExceptionMessage(e), e.StackTrace);
                throw new CdmException((int)ErrorTypes.GatherOldPCDriveInformationFailed, false);
            }
        }
        #endregion
    }
}
