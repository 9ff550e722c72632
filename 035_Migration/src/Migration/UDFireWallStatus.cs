namespace Migration
{
    using System.Collections.Generic;

    /// <summary>The firewall policy of each profile as read before the migration changed it.</summary>
    public static class UDFireWallStatus
    {
        private static List<FirewallRuleSetting> defaultStat;

        public static List<FirewallRuleSetting> GetDefaultStat()
        {
            return defaultStat;
        }

        public static void SetDefaultStat(IEnumerable<FirewallRuleSetting> profiles)
        {
            defaultStat = new List<FirewallRuleSetting>(profiles);
        }
    }
}
