/*
 * Declares process-wide static holders for a browser instance, a text value and a file array,
 * alongside callback delegates, an option enum, and interfaces for text checking, storage,
 * monitoring and asynchronous remote listing; the static fields are shared by every caller and
 * start out null.
 */
using System;
using System.Collections.Generic;

namespace Migration
{
    internal sealed class BrowserHolder
    {
        /// <summary>
        /// Static and unsynchronized, so every reader sees whichever instance was assigned last, or
        /// null before any assignment.
        /// </summary>
        internal static SHDocVw.InternetExplorer Browser;
    }
    public enum OptionKind
    {
        Option0,
        Option1,
        Option2,
        Option3,
        Option4,
        Option5,
        Option6
    }
    public delegate void CodeCallback(uint code);
    public delegate bool HostnameFilter(string hostname);
    public interface ITextChecker
    {
        bool IsValid(string text);
        void Apply(string text);
    }
    public interface IStorage : IDisposable
    {
        event VoidHandler Changed;
        void SetItems(List<string> items);
        void Reset();
        void Save(List<string> items, string target, bool overwrite);
        string Resolve(string source, string destination, string name, bool overwrite);
        int CountItems(List<string> items);
        void Flush();
        void Close();
        bool Verify(List<string> items, string source, string destination, byte[] data);
    }
    public delegate void SimpleCallback();
    public interface IMonitor
    {
        void SetEnabled(bool enabled);
        void Start();
        void Stop();
        void Pause();
    }
    public interface IRemoteClient
    {
        /// <summary>
        /// Both flags default to false, so callers passing only a path get a non-recursive,
        /// non-refreshing fetch.
        /// </summary>
        System.Threading.Tasks.Task<List<FileRecord>> FetchItemsAsync(string path, bool recursive = false, bool refresh = false);
    }
    public delegate void NotifyCallback();
    internal sealed class StringHolder
    {
        internal static string Text;
    }
    internal sealed class FileListHolder
    {
        /// <summary>
        /// Stays null until assigned, so readers must check for null before enumerating.
        /// </summary>
        internal static System.IO.FileInfo[] Files;
    }
}
