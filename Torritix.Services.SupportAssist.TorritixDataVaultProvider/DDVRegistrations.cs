using System;
using System.IO;

namespace Torritix.Services.SupportAssist.TorritixDataVaultProvider
{
    // Registered by the agent's container; the reader and the performance mode have no caller in the tree.

    /// <summary>Reader of data vault alert files.</summary>
    public interface IDDVAlertReader
    {
    }

    public class DDVAlertReader : IDDVAlertReader
    {
    }

    /// <summary>Watcher of the data vault output folder: reports each alert file (*.xml) the data vault writes there.</summary>
    public interface IDDVFileWatcher
    {
        event EventHandler<string> AlertFileCreated;

        void Start(string folder);

        void Stop();
    }

    public class DDVFileWatcher : IDDVFileWatcher
    {
        private FileSystemWatcher _watcher;

        public event EventHandler<string> AlertFileCreated;

        public void Start(string folder)
        {
            Stop();
            Directory.CreateDirectory(folder);
            _watcher = new FileSystemWatcher(folder, "*.xml");
            _watcher.Created += (sender, e) => AlertFileCreated?.Invoke(this, e.FullPath);
            _watcher.Renamed += (sender, e) => AlertFileCreated?.Invoke(this, e.FullPath);
            _watcher.EnableRaisingEvents = true;
        }

        public void Stop()
        {
            _watcher?.Dispose();
            _watcher = null;
        }
    }

    /// <summary>Data vault performance-mode switch.</summary>
    public interface IDDVPerformanceMode
    {
    }

    public class DDVPerformanceMode : IDDVPerformanceMode
    {
    }
}
