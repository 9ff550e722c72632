namespace pelveRex.Common.Client.Drivers.Updates.Models
{
    /// <summary>
    /// Whether a newer Torritix version is available, copied directly from the scan result.
    /// </summary>
    public class TorritixUpdate
    {
        public bool HasTorritixUpdate { get; set; }
        public string Version { get; set; }
    }
}
