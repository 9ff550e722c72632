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

    /// <summary>
    /// Error types of the migration engine; the value is the error code registered for it. The
    /// values follow the codes the pieces throw with (2501 JSON version, 2601-2609 drive and
    /// migration information, 2952 access denied, 2965-2970 file transfer tool); the others
    /// continue those blocks.
    /// </summary>
    public enum ErrorTypes
    {
        UnableToBind = 2946,
        DiscoveryPortInUse = 2947,
        Unknown = 2948,
        InvalidUnsignedInteger = 2949,
        BackOffTimeExceeded = 2950,
        PairingIncomplete = 2951,
        FolderAccessDenied = 2952,
        EverythingSearchUtilityNotStarted = 2953,
        EverythingSearchUtilityAlreadyStopped = 2954,
        FileTransferRunFileTransferRemoteConfigurationFailed = 2965,
        FileTransferSetAclOperationFailed = 2966,
        FileTransferPc2PcClientOperationFailed = 2967,
        FileTransferInvalidOperation = 2968,
        FileTransferUnknownError = 2969,
        FileTransferFileDoesNotExist = 2970,
        UnsignedInvalidUtilityExecution = 2971,
        FirewallException = 2972,
        ModifiedSignedExecutable = 2973,
        MulitpleInstance = 2974,
        InvalidJson = 2501,
        FetchUserSettingsFailed = 2600,
        FetchMigrationInformationFailed = 2601,
        DriveMappingFailed = 2602,
        ReadDriveInformationFailed = 2603,
        GatherOldPCDriveInformationFailed = 2604,
        CalculateDriveSizesFailed = 2605,
        FolderTreeDetailsFetchFailed = 2606,
        RecalculateSpaceFailed = 2607,
        GatherFolderContentFailed = 2608,
        EstimateTransferTimeFailed = 2609,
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

namespace Migration
{
    using System.Collections.ObjectModel;

    /// <summary>One result object of a shell query (its value in BaseObject).</summary>
    public sealed class PowershellResult
    {
        public PowershellResult(object baseObject)
        {
            BaseObject = baseObject;
        }

        public object BaseObject { get; }
    }

    /// <summary>
    /// The seam through which the locale and OS queries run a shell command (PowerShell on
    /// Windows); each query class answers its commands.
    /// </summary>
    public abstract class PowershellAction
    {
        public abstract Collection<PowershellResult> SafeInvokeReturningObjectCollection(string command);
    }
}
