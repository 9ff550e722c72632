namespace Shared
{
    /// <summary>
    /// Result of NetworkChecks.GetNetworkStatus.
    /// </summary>
    public sealed class NetworkStatus
    {
        public bool Condition { get; set; }

        public string Message { get; set; }

        public int ErrorCode { get; set; }

        public string LanNetworkName { get; set; }

        public string LanSecurityState { get; set; }

        public string WifiCategory { get; set; }

        public string Name { get; set; }

        public bool WifiSecurityState { get; set; }
    }
}
