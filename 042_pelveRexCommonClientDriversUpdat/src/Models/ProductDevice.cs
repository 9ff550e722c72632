/*
 * One offered driver update, built in GetDriverUpdates's final pass from the matched catalog
 * driver and the installed inventory item; it carries the text to display and the files to
 * download.
 */
using System.Collections.Generic;

namespace pelveRex.Common.Client.Drivers.Updates.Models
{
    public class ProductDevice
    {
        public string ScanPnpId { get; set; }
        public string CatalogPnpId { get; set; }
        public string DriverTorritixVersion { get; set; }

        public string DeviceDescription { get; set; }
        public string DriverId { get; set; }
        public string DriverTitle { get; set; }
        public string DriverReleaseDate { get; set; }
        public string DriverLastUpdateDate { get; set; }
        public string DriverDescription { get; set; }
        public bool DriverIsCertified { get; set; }
        public string DriverCategory { get; set; }
        public string DriverType { get; set; }
        /// <summary>
        /// ScanVersion is the installed version; CatalogVersion is the Driver element's
        /// VendorVersion attribute.
        /// </summary>
        public string ScanVersion { get; set; }
        public string CatalogVersion { get; set; }
        public bool RebootRequired { get; set; }
        public string DriverImportanceLevel { get; set; }
        public List<DriverFile> DriverFiles { get; set; }
    }
}
