using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    /// <summary>
    /// The client application that calls the update service; two infos are the same client when
    /// name and version match.
    /// </summary>
    [DataContract]
    public sealed class ApplicationInfo : IEquatable<ApplicationInfo>
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string Version { get; set; }
        [DataMember] public bool? TelemetryConsent { get; set; }

        public bool Equals(ApplicationInfo other) =>
            other != null && string.Equals(Name, other.Name) && string.Equals(Version, other.Version);

        public override bool Equals(object obj) => Equals(obj as ApplicationInfo);

        public override int GetHashCode() => (Name ?? string.Empty).GetHashCode() ^ (Version ?? string.Empty).GetHashCode();
    }
}
