namespace Migration
{
    /// <summary>The port and protocols of the migration's firewall rules.</summary>
    public static class MagicStrings
    {
        /// <summary>The discovery port (UDP HELLO and the TCP listener use the same number).</summary>
        public static int CDMPort
        {
            get { return ConfigReader.GetInt("DiscoveryPort"); }
        }

        public const int CDMFirewallTCP = 6;

        public const int CDMFirewallUDP = 17;
    }
}
