using System.Diagnostics.CodeAnalysis;

namespace Migration
{
    /// <summary>
    /// Profile rule entity read by MigrationSettings.FirewallConnectionDetails. The same class stands at the
    /// end of CdmWhiteListing.cs, which is left out with the rest of PreCheckService: when that
    /// file compiles, leave this copy out of the build.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class FirewallRuleSetting
    {
        public string ProfileName { get; set; }
        public string ConnectionRule { get; set; }
    }
}
