using System;
using System.Collections.Generic;
using pelveRex.Common.Client.Drivers.Updates.Models;

namespace pelveRex.Common.Client.Drivers.Updates.Core
{
    /// <summary>
    /// A downloadable driver read from the drivers catalog, with the devices it applies to and its
    /// files.
    /// </summary>
    public class AgileDriver
    {
        public string Id { get; set; }
        public string Category { get; set; }
        public string Type { get; set; }
        public string Title { get; set; }
        public string TorritixVersion { get; set; }
        public string TorritixOriginalVersion { get; set; }
        public DateTime Released { get; set; }
        public DateTime LastUpdated { get; set; }
        public string VendorVersion { get; set; }
        public string Description { get; set; }
        public string Importance { get; set; }
        public bool isCertified { get; set; }
        public bool isRestartRequired { get; set; }
        public List<AgileDevice> Devices { get; } = new List<AgileDevice>();
        public List<DriverFile> Files { get; } = new List<DriverFile>();

        public void AddDevice(AgileDevice device)
        {
            Devices.Add(device);
        }
    }
}
