/*
 * Serializable inventory entry adding a CompatibleID string to InventoryObject's fields.
 */
namespace pelveRex.Common.Client.Drivers.Models
{
    [System.Serializable]
    public class InventoryDevice : InventoryObject
    {
        public string CompatibleID;
    }
}
