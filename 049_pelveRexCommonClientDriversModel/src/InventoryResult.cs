/*
 * Gathers one inventory's results: system identifiers, OS details, device and package lists, a
 * BIOS device, two XML documents, registry key/value pairs and update information. The collections
 * and nested objects are created at construction, so they start empty rather than null.
 */
using System.Collections.Generic;
using System.Xml;

namespace pelveRex.Common.Client.Drivers.Models
{
    public class InventoryResult
    {
        public string BiosVersion;
        public string SystemID;
        public string Tag;
        public string ProductID;
        public bool ScanEnabled;
        public int DriverLogicVersion
        {
            get
            {
                return _driverLogicVersion;
            }

            // Values of zero or below are ignored and the previous value is kept, so setting 0
            // leaves the default of 1.
            set
            {
                if (value > 0)
                {
                    _driverLogicVersion = value;
                }
            }
        }

        private int _driverLogicVersion = 1;

        public OsInfo OS = new OsInfo();

        public List<InventoryDevice> Devices = new List<InventoryDevice>();

        public List<InventoryPackage> Packages = new List<InventoryPackage>();

        public InventoryDevice BiosDevice = new InventoryDevice();

        public XmlDocument xDevicesDoc = new XmlDocument();

        public XmlDocument xDriversDoc = new XmlDocument();

        public Dictionary<string, string> registryKeyValue = new Dictionary<string, string>();

        public TorritixUpdate TorritixUpdate = new TorritixUpdate();
    }
}
