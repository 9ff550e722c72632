// Stand-in for Windows.Management.Deployment.PackageManager (WinRT is absent under Mono). It holds
// the packages staged or added through it during this process (none at start, so a fresh machine
// has no packages), reading each package's identity from the AppxManifest.xml inside the .appx.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.ApplicationModel;
using Windows.Foundation;

namespace Windows.Management.Deployment
{
    [Flags]
    public enum DeploymentOptions : uint
    {
        None = 0,
        ForceApplicationShutdown = 1,
        DevelopmentMode = 2,
        InstallAllResources = 32,
        ForceTargetApplicationShutdown = 64
    }

    [Flags]
    public enum RemovalOptions : uint
    {
        None = 0,
        PreserveApplicationData = 4096,
        RemoveForAllUsers = 524288
    }

    public enum PackageInstallState
    {
        NotInstalled = 0,
        Staged = 1,
        Installed = 2,
        Paused = 6
    }

    public struct DeploymentProgress
    {
        public uint percentage;
    }

    public sealed class DeploymentResult
    {
        public string ErrorText { get; internal set; }
        public Guid ActivityId { get; } = Guid.NewGuid();
        public Exception ExtendedErrorCode { get; internal set; }
        public bool IsRegistered { get; internal set; }
    }

    public sealed class PackageUserInformation
    {
        public string UserSecurityId { get; internal set; }
        public PackageInstallState InstallState { get; internal set; }
    }

    public sealed class PackageManager
    {
        private sealed class Entry
        {
            public Package Package;
            public bool Provisioned;
            public readonly Dictionary<string, PackageInstallState> Users = new Dictionary<string, PackageInstallState>();
        }

        // One store per process: every PackageManager sees the same packages, as on Windows.
        private static readonly List<Entry> Store = new List<Entry>();

        private static string CurrentUserSid()
        {
            try { return WindowsIdentity.GetCurrent().User?.ToString() ?? Environment.UserName; }
            catch (Exception) { return Environment.UserName; }
        }

        public IEnumerable<Package> FindPackages(string packageFamilyName)
        {
            lock (Store) return Store.Where(e => e.Package.Id.FamilyName == packageFamilyName).Select(e => e.Package).ToList();
        }

        public IEnumerable<PackageUserInformation> FindUsers(string packageFullName)
        {
            lock (Store)
                return Store.Where(e => e.Package.Id.FullName == packageFullName)
                    .SelectMany(e => e.Users.Select(u => new PackageUserInformation { UserSecurityId = u.Key, InstallState = u.Value })).ToList();
        }

        public Package FindPackageForUser(string userSecurityId, string packageFullName)
        {
            lock (Store)
                return Store.FirstOrDefault(e => e.Package.Id.FullName == packageFullName && e.Users.TryGetValue(userSecurityId, out var s) && s == PackageInstallState.Installed)?.Package;
        }

        public IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> StagePackageAsync(Uri packageUri, IEnumerable<Uri> dependencyPackageUris, DeploymentOptions deploymentOptions) =>
            Run(() => { Stage(packageUri, dependencyPackageUris); });

        public IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> AddPackageAsync(Uri packageUri, IEnumerable<Uri> dependencyPackageUris, DeploymentOptions deploymentOptions) =>
            Run(() => { Stage(packageUri, dependencyPackageUris).Users[CurrentUserSid()] = PackageInstallState.Installed; });

        public IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> UpdatePackageAsync(Uri packageUri, IEnumerable<Uri> dependencyPackageUris, DeploymentOptions deploymentOptions) =>
            AddPackageAsync(packageUri, dependencyPackageUris, deploymentOptions);

        public IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> ProvisionPackageForAllUsersAsync(string packageFamilyName) =>
            Run(() => { foreach (var e in Family(packageFamilyName)) e.Provisioned = true; });

        public IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> DeprovisionPackageForAllUsersAsync(string packageFamilyName) =>
            Run(() => { foreach (var e in Family(packageFamilyName)) e.Provisioned = false; });

        /// <summary>Removes the current user's registration, or the whole package with RemoveForAllUsers.</summary>
        public IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> RemovePackageAsync(string packageFullName, RemovalOptions removalOptions) =>
            Run(() =>
            {
                lock (Store)
                {
                    Entry entry = Store.FirstOrDefault(e => e.Package.Id.FullName == packageFullName)
                        ?? throw new InvalidOperationException("Package " + packageFullName + " is not installed.");
                    entry.Users.Remove(CurrentUserSid());
                    if ((removalOptions & RemovalOptions.RemoveForAllUsers) != 0 || entry.Users.Count == 0)
                    {
                        Store.Remove(entry);
                    }
                }
            });

        private static List<Entry> Family(string familyName)
        {
            lock (Store)
            {
                var found = Store.Where(e => e.Package.Id.FamilyName == familyName).ToList();
                if (found.Count == 0) throw new InvalidOperationException("No staged package of family " + familyName + ".");
                return found;
            }
        }

        private static Entry Stage(Uri packageUri, IEnumerable<Uri> dependencyPackageUris)
        {
            foreach (Uri dependency in dependencyPackageUris ?? Enumerable.Empty<Uri>())
            {
                ReadIdentity(dependency);
            }
            PackageId id = ReadIdentity(packageUri);
            lock (Store)
            {
                Entry entry = Store.FirstOrDefault(e => e.Package.Id.FullName == id.FullName);
                if (entry == null)
                {
                    entry = new Entry { Package = new Package(id) };
                    Store.Add(entry);
                }
                return entry;
            }
        }

        /// <summary>The Identity element of the package's AppxManifest.xml.</summary>
        private static PackageId ReadIdentity(Uri packageUri)
        {
            using (ZipArchive zip = ZipFile.OpenRead(packageUri.LocalPath))
            {
                ZipArchiveEntry manifest = zip.GetEntry("AppxManifest.xml") ?? throw new InvalidDataException(packageUri.LocalPath + " holds no AppxManifest.xml.");
                using (Stream s = manifest.Open())
                {
                    XElement identity = XDocument.Load(s).Root.Elements().First(e => e.Name.LocalName == "Identity");
                    Version v = Version.Parse((string)identity.Attribute("Version"));
                    string publisher = (string)identity.Attribute("Publisher");
                    return new PackageId
                    {
                        Name = (string)identity.Attribute("Name"),
                        Publisher = publisher,
                        PublisherId = PublisherId(publisher),
                        Version = new PackageVersion { Major = (ushort)v.Major, Minor = (ushort)v.Minor, Build = (ushort)Math.Max(v.Build, 0), Revision = (ushort)Math.Max(v.Revision, 0) },
                        Architecture = ((string)identity.Attribute("ProcessorArchitecture") ?? "neutral").ToLowerInvariant()
                    };
                }
            }
        }

        /// <summary>
        /// The 13-character publisher id Windows derives from the publisher name: the first 64 bits
        /// of SHA-256 over its UTF-16LE bytes, in 5-bit groups of Crockford's base32.
        /// </summary>
        private static string PublisherId(string publisher)
        {
            const string alphabet = "0123456789abcdefghjkmnpqrstvwxyz";
            byte[] hash;
            using (SHA256 sha = SHA256.Create()) hash = sha.ComputeHash(Encoding.Unicode.GetBytes(publisher ?? string.Empty));
            ulong bits = 0;
            for (int i = 0; i < 8; i++) bits = (bits << 8) | hash[i];
            var id = new StringBuilder();
            for (int i = 0; i < 13; i++)
            {
                // 65 bits: the 64 hash bits followed by one zero bit.
                int shift = 64 - 5 * (i + 1);
                int group = shift >= 0 ? (int)((bits >> shift) & 31) : (int)((bits << -shift) & 31);
                id.Append(alphabet[group]);
            }
            return id.ToString();
        }

        /// <summary>Runs the work; a failure comes back in the result's ExtendedErrorCode, as in WinRT.</summary>
        private static IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> Run(Action work) =>
            new TaskAsyncOperationWithProgress<DeploymentResult, DeploymentProgress>(Task.Run(() =>
            {
                try
                {
                    work();
                    return new DeploymentResult { IsRegistered = true };
                }
                catch (Exception ex)
                {
                    return new DeploymentResult { ExtendedErrorCode = ex, ErrorText = ex.Message };
                }
            }));
    }
}
