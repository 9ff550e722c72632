namespace pelveRex.Common.Client.Drivers.Updates.Core
{
    /// <summary>
    /// A device (PnP ID) that a catalog driver applies to.
    /// </summary>
    public class AgileDevice
    {
        public string ID { get; set; }
    }
}
