namespace Torritix.Services.SupportAssist.TorritixDataVaultProvider
{
    // Registered by the agent's container; no caller in the tree uses a member of them.

    /// <summary>Reader of data vault alert files.</summary>
    public interface IDDVAlertReader
    {
    }

    public class DDVAlertReader : IDDVAlertReader
    {
    }

    /// <summary>Watcher of the data vault output folder.</summary>
    public interface IDDVFileWatcher
    {
    }

    public class DDVFileWatcher : IDDVFileWatcher
    {
    }

    /// <summary>Data vault performance-mode switch.</summary>
    public interface IDDVPerformanceMode
    {
    }

    public class DDVPerformanceMode : IDDVPerformanceMode
    {
    }
}
