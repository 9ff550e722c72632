/*
 * Serializable inventory entry adding an UpgradeID string to InventoryObject's fields.
 */
namespace pelveRex.Common.Client.Drivers.Models
{
    [System.Serializable]
    public class InventoryPackage : InventoryObject
    {
        public string UpgradeID;
    }
}
