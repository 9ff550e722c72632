/*
 * Declares shared contracts for the migration code: a file-store abstraction, connection
 * operations, callback delegates, two static holders for process-wide state and numeric error
 * codes.
 */
namespace Migration
{
    public interface IFileStore
    {
        bool Exists(string path);
        System.IO.DirectoryInfo GetDirectory(string path);
        string GetRootPath();
        void SetReadOnly(string path, bool readOnly);
    }

    public delegate void TcpSocketHandler(IConnectionSettings tcpSocket);

    internal sealed class MigrationStateHolder
    {
        /// <summary>
        /// Static, so one value is shared process-wide; it stays null until assigned, so readers
        /// must check for null.
        /// </summary>
        internal static MimeLio.MigrationInfo.Out.PreparingOnSource PreparingState;
    }

    public interface IConnectionEvents
    {
        void Connect();
        void Disconnect();
        /// <summary>
        /// Implementations must assign both out flags before returning.
        /// </summary>
        void GetStatus(out bool isConnected, out bool isAvailable);
        void Send(PacketBase packet);
    }

    /// <summary>
    /// Explicit values keep the numbers stable if members are reordered; the range has gaps, such
    /// as 2466 to 2469.
    /// </summary>
    public enum ErrorCode
    {
        NetworkInfoFetchFailed = 2460,

        OldPcBatteryCritical = 2461,

        AdminAccessRequired = 2462,

        Process32BitOn64Bit = 2463,

        NotOnAcPower = 2464,

        BatteryCritical = 2465,

        ProfilePhotoUnavailable = 2470,

        OsBelowVersion8 = 2473,

        PcOnAcPower = 2474,

        OsWindows8 = 2475,

        OsWindows81 = 2476,

        OsWindows10 = 2477,

        ConnectedToNetwork = 2478,

        RunningAsAdmin = 2479,

        LocaleNotEnUs = 2480,

        AppsRequiringClose = 2481,

        NoNetworkConnection = 2482,

        RequiresWindows10 = 2483,

        NotRunningAsAdmin = 2484,

        OldPcOnAcPower = 2496,

        FirewallInboundBlocked = 2498,
    }

    internal sealed class BufferStore
    {
        /// <summary>
        /// Starts as null rather than an empty list, so the list must be created before buffers are
        /// added.
        /// </summary>
        internal static System.Collections.Generic.List<byte[]> Buffers;
    }

    public delegate void StatusChangedHandler();
}
