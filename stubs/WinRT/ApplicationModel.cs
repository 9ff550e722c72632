// Stand-in for Windows.ApplicationModel.Package / PackageId / PackageVersion (WinRT is absent
// under Mono): the identity of a package held by the Windows.Management.Deployment stand-in.
namespace Windows.ApplicationModel
{
    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }

    public sealed class PackageId
    {
        public string Name { get; internal set; }
        public string Publisher { get; internal set; }
        public string PublisherId { get; internal set; }
        public PackageVersion Version { get; internal set; }
        public string Architecture { get; internal set; }

        /// <summary>Name_PublisherId, as Windows forms it.</summary>
        public string FamilyName => Name + "_" + PublisherId;

        /// <summary>Name_Version_Architecture__PublisherId (no resource id), as Windows forms it.</summary>
        public string FullName => string.Format("{0}_{1}.{2}.{3}.{4}_{5}__{6}", Name, Version.Major, Version.Minor, Version.Build, Version.Revision, Architecture, PublisherId);
    }

    public sealed class Package
    {
        internal Package(PackageId id) { Id = id; }
        public PackageId Id { get; }
    }
}
