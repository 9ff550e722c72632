// Types that 035's files use and no file declares (names only 035 uses).
namespace Migration
{
    using System.Collections.Generic;
    using System.Configuration;
    using Shared;

    /// <summary>How the control channel reached the other PC (the packets carry it).</summary>
    public enum AddressKind
    {
        IPAddress = 0,
        Hostname,
    }

    /// <summary>Kind of a file-system entry.</summary>
    public enum EntryKind
    {
        File = 0,
        Directory,
        Folder = Directory,
    }

    /// <summary>Error types of the migration engine; the value is the error code registered for it.</summary>
    public enum ErrorTypes
    {
        UnableToBind = 2500,
        DiscoveryPortInUse,
        Unknown,
        InvalidUnsignedInteger,
        BackOffTimeExceeded,
        PairingIncomplete,
        FolderAccessDenied,
        EverythingSearchUtilityNotStarted,
        EverythingSearchUtilityAlreadyStopped,
        FileTransferRunFileTransferRemoteConfigurationFailed,
        FileTransferSetAclOperationFailed,
        FileTransferPc2PcClientOperationFailed,
        FileTransferInvalidOperation,
        FileTransferUnknownError,
        FileTransferFileDoesNotExist,
        UnsignedInvalidUtilityExecution,
        FirewallException,
        ModifiedSignedExecutable,
        MulitpleInstance,
        InvalidJson,
        FetchUserSettingsFailed,
        FetchMigrationInformationFailed,
        DriveMappingFailed,
        ReadDriveInformationFailed,
        GatherOldPCDriveInformationFailed,
        CalculateDriveSizesFailed,
        FolderTreeDetailsFetchFailed,
        RecalculateSpaceFailed,
        GatherFolderContentFailed,
        EstimateTransferTimeFailed,
    }

    /// <summary>Error-code registry keyed by <see cref="ErrorTypes"/>, over the foundation's registry.</summary>
    public abstract class ErrorCodes : ErrorCodeRegistry
    {
        protected ErrorCodes()
        {
            ErrorMessages = new Table(this);
        }

        protected Table ErrorMessages { get; }

        protected sealed class Table
        {
            private readonly ErrorCodes owner;

            internal Table(ErrorCodes owner)
            {
                this.owner = owner;
            }

            public void Add(ErrorTypes type, string message)
            {
                owner.RegisterError((int)type, message);
            }
        }
    }

    /// <summary>The program's settings (appSettings of the exe's config).</summary>
    public static partial class ConnectionSettings
    {
        public static string GetAppConfigValue(string key)
        {
            return ConfigReader.GetValue(SettingScope.Application, key, true);
        }
    }

    /// <summary>Status texts the migration writes into the CDM database and reports.</summary>
    public static class MigrationStatusCodes
    {
        public enum CommonMigrationStatus
        {
            LocaleNotSupported,
            LocaleSupported,
            LoggedInUserAsDuplicateMigration,
            LoggedInUserAsNewMigration,
            LoggedInUserFailed,
            LoggedInUserFound,
            MigratableBatteryStatus,
            MigratableNetworkAdapters,
            NonMigratableBatteryStatus,
            NonMigratableNetworkAdapters,
            None,
            PreCheck,
            PreCheckCompleted,
            PreCheckFailed,
            SupportedWindowsOs,
            UnsupportedWindowsOs,
        }

        public enum NewPCMigrationStatus
        {
            CheckingCompatibilityFailed,
            CheckingLanguageFailed,
            CheckingProfilesFailed,
            CompatibilityChecked,
            CompatibilityPending,
            Completed,
            DriveMappingCompleted,
            FallbackCompleted,
            FallbackCompletedWithWarnings,
            FallbackInProfiles,
            FileMigrationCleanup,
            FileMigrationCompleted,
            FileMigrationEnded,
            FileMigrationNotSelected,
            FileMigrationStarted,
            LanguageChecked,
            ProfilesChecked,
        }
    }
}

namespace Migration
{
    /// <summary>A piece that runs for one side of the migration and reports the other PC's system information.</summary>
    public interface IEventSource
    {
        event DeviceDiscoveredHandler Changed;

        void Handle(DeviceKind deviceKind);
    }
}

namespace Migration
{
    /// <summary>A pairing event without data (PairingManager.Faulted).</summary>
    public delegate void VoidHandler2();
}

namespace Migration
{
    using System;

    /// <summary>A failure of the migration engine reported with its text (pairing start-up).</summary>
    [Serializable]
    public class CalvaDexException : Exception
    {
        public CalvaDexException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public CalvaDexException(string message)
            : base(message)
        {
        }
    }
}
