using System.Diagnostics.CodeAnalysis;

namespace Migration
{
    /// <summary>
    /// One exclusion of MigrationSettings.DriveSpecificExclusions (drive or user location basis).
    /// Nothing reads its members yet.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class PathEntry
    {
        public string Path { get; set; }
    }
}
