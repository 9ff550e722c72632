namespace Migration
{
    using System.Collections.Generic;

    /// <summary>The firewall policy of each profile as read before the migration changed it.</summary>
    public static class UDFireWallStatus
    {
        public static IEnumerable<FirewallRuleSetting> GetDefaultStat()
        {
            return MigrationSettings.FirewallConnectionDetails;
        }
    }
}
