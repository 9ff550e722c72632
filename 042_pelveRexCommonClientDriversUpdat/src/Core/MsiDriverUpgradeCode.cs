namespace pelveRex.Common.Client.Drivers.Updates.Core
{
    /// <summary>
    /// A filter entry: the driver is not needed when the version found at UpgradeCode (a registry
    /// path or an uninstall entry code) is at least Version.
    /// </summary>
    public class MsiDriverUpgradeCode
    {
        public string DriverId { get; set; }
        public string UpgradeCode { get; set; }
        public string Version { get; set; }
    }
}
