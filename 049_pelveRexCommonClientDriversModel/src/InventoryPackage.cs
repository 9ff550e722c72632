namespace pelveRex.Common.Client.Drivers.Models
{
    /// <summary>
    /// Serializable is not inherited, so this subclass is not marked serializable by the base
    /// attribute.
    /// </summary>
    public class InventoryPackage : InventoryObject
    {
        public string UpgradeID;
    }
}
