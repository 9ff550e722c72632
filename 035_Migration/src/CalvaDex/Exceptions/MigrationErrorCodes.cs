using Migration;
using System.Diagnostics.CodeAnalysis;

namespace CalvaDex.Exceptions
{
    /// <summary>
    /// Maps each error type to its user-facing text; each key is added once, and Add throws on a
    /// duplicate.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class MigrationErrorCodes : ErrorCodes
    {
        /// <Summary>
        /// Initializes a new instance of the <see cref="MigrationErrorCodes"/> class.
        /// </Summary>
        public MigrationErrorCodes()
        {
            // Error when binding to a port

            ErrorMessages.Add(ErrorTypes.UnableToBind, "Unable to bind to any network interface");
            // The port is read from app config when this instance is built, so the text shows the
            // value current at that time.
            ErrorMessages.Add(ErrorTypes.DiscoveryPortInUse, "Discovery port (" + ConnectionSettings.GetAppConfigValue("DiscoveryPort") + ") in use");

            ErrorMessages.Add(ErrorTypes.Unknown, "Unknown error occurred");

            ErrorMessages.Add(ErrorTypes.InvalidUnsignedInteger, "Invalid unsigned integer");

            // Error while Entering pairing code before backOffTimeExceed
            ErrorMessages.Add(ErrorTypes.BackOffTimeExceeded, "Pairing Code entered before completion of back-off time");

            // Error while Entering pairing code before validate completed
            ErrorMessages.Add(ErrorTypes.PairingIncomplete, "Pairing code entered before pairing complete");

            // attempt to view tree details for a path with access denied
            ErrorMessages.Add(ErrorTypes.FolderAccessDenied, "Trying to view folder tree details for an access denied path");

            // attempt to get file system entries without running the search utility in background
            ErrorMessages.Add(ErrorTypes.EverythingSearchUtilityNotStarted, "Trying to get file system entries without running everything search utility in background");

            // attempt to stop everything search utility even when it is not running in background
            ErrorMessages.Add(ErrorTypes.EverythingSearchUtilityAlreadyStopped, "Trying to stop everything search utility even though it is not running in background");

            // errors in ReceiveMigratedDataTask (errors generated while starting the file transfer agent on client)
            ErrorMessages.Add(ErrorTypes.FileTransferRunFileTransferRemoteConfigurationFailed, "Failed to create remote configuration for SampleFileTransfer utility");
            // These FileTransfer entries cover failures while starting the file transfer agent on
            // the client.
            ErrorMessages.Add(ErrorTypes.FileTransferSetAclOperationFailed, "Error while setting ACL");
            ErrorMessages.Add(ErrorTypes.FileTransferPc2PcClientOperationFailed, "Start FileChannelServer failed");
            ErrorMessages.Add(ErrorTypes.FileTransferInvalidOperation, "Start FileChannelServer failed due to incorrect passed arguments");
            // Same text as the general Unknown entry, but kept as its own key so the file transfer
            // source stays distinguishable.
            ErrorMessages.Add(ErrorTypes.FileTransferUnknownError, "Unknown error occurred");
            ErrorMessages.Add(ErrorTypes.FileTransferFileDoesNotExist, "File doesn't exist");

            // Unsigned executables and ones with a changed hash are separate cases, each with its
            // own message.
            ErrorMessages.Add(ErrorTypes.UnsignedInvalidUtilityExecution, "Attempt to use unsigned exe");
            ErrorMessages.Add(ErrorTypes.FirewallException, "Firewall blocking inbound connections");
            ErrorMessages.Add(ErrorTypes.ModifiedSignedExecutable, "Attempt to use file with invalid hash");

            // Shown when a CDM process is found running without a parent; the user has to end it
            // before going on.
            ErrorMessages.Add(ErrorTypes.MulitpleInstance, "CDM process Running without a parent, please kill it to proceed");

            ErrorMessages.Add(ErrorTypes.InvalidJson, "Invalid JSON file");

            ErrorMessages.Add(ErrorTypes.FetchUserSettingsFailed, "Unable to fetch User Settings Information");
            // This message asks the user to restart both PCs, unlike the other fetch failures.
            ErrorMessages.Add(ErrorTypes.FetchMigrationInformationFailed, "Fetching Migration Information failed. Please restart both the PCs and try again.");
            ErrorMessages.Add(ErrorTypes.DriveMappingFailed, "Drive Mapping failed.");
            ErrorMessages.Add(ErrorTypes.ReadDriveInformationFailed, "Retrieval of drive space information failed.");
            ErrorMessages.Add(ErrorTypes.GatherOldPCDriveInformationFailed, "Gathering Old PC drive information failed");
            ErrorMessages.Add(ErrorTypes.CalculateDriveSizesFailed, "Unable to calculate Drive sizes");
            ErrorMessages.Add(ErrorTypes.FolderTreeDetailsFetchFailed, "Unable to fetch folder tree details");
            ErrorMessages.Add(ErrorTypes.RecalculateSpaceFailed, "Unable to fetch Recalculate space information");
            ErrorMessages.Add(ErrorTypes.GatherFolderContentFailed, "Unable to gather folder contents");
            ErrorMessages.Add(ErrorTypes.EstimateTransferTimeFailed, "Unable to calculate estimated transfer time");
        }
    }
}
