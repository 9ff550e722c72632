using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Updates that were installed but wait for a reboot to finish, kept across service restarts.
    /// </summary>
    internal static class PersistentPendingInstallUpdate
    {
        private static readonly object _Sync = new object();
        private static string FilePath => Path.Combine(ServiceCfg.DataPath, "PendingInstallUpdates.xml");

        /// <summary>The pending updates, or null when none were recorded.</summary>
        public static PendingInstallUpdatesData Get()
        {
            lock (_Sync)
            {
                if (!File.Exists(FilePath))
                    return null;
                using (var stream = File.OpenRead(FilePath))
                    return (PendingInstallUpdatesData) new DataContractSerializer(typeof(PendingInstallUpdatesData)).ReadObject(stream);
            }
        }

        public static void Add(IEnumerable<TorritixUpdatePackageInfo> packages)
        {
            lock (_Sync)
            {
                var data = Get() ?? new PendingInstallUpdatesData();
                data.PendingInstallUpdates.AddRange(packages);
                using (var stream = File.Create(FilePath))
                    new DataContractSerializer(typeof(PendingInstallUpdatesData)).WriteObject(stream, data);
            }
        }
    }

    /// <summary>
    /// The ISV components locked against updates (ApplyAndLockISVUpdates locks them), kept in the
    /// service's data folder.
    /// </summary>
    internal static class IgnoreList
    {
        private static readonly object _Sync = new object();
        private static string FilePath => Path.Combine(ServiceCfg.DataPath, "IsvLocks.xml");

        public static List<ISVComponent> IsvLocks
        {
            get
            {
                lock (_Sync)
                {
                    if (!File.Exists(FilePath))
                        return new List<ISVComponent>();
                    using (var stream = File.OpenRead(FilePath))
                        return (List<ISVComponent>) new DataContractSerializer(typeof(List<ISVComponent>)).ReadObject(stream);
                }
            }
        }

        public static void AddIsvLock(ISVComponent component)
        {
            lock (_Sync)
            {
                var locks = IsvLocks.Where(l => l.Id != component.Id).ToList();
                locks.Add(component);
                Save(locks);
            }
        }

        public static void RemoveIsvLock(string id)
        {
            lock (_Sync)
                Save(IsvLocks.Where(l => l.Id != id).ToList());
        }

        public static void RemoveAllIsvLocks()
        {
            lock (_Sync)
                Save(new List<ISVComponent>());
        }

        private static void Save(List<ISVComponent> locks)
        {
            using (var stream = File.Create(FilePath))
                new DataContractSerializer(typeof(List<ISVComponent>)).WriteObject(stream, locks);
        }
    }
}
