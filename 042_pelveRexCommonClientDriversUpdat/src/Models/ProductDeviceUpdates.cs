using System;
using System.Collections.Generic;

namespace pelveRex.Common.Client.Drivers.Updates.Models
{
    /// <summary>
    /// Result of one update check: product and OS details from the scan, the approved updates and
    /// the Torritix update status.
    /// </summary>
    public class ProductDeviceUpdates
    {
        private List<ProductDevice> _updates;

        public bool ProductScanEnabled { get; set; }
        public string ProductCode { get; set; }
        public string ServiceTag { get; set; }
        public string OSLocale { get; set; }
        public string OSCode { get; set; }
        public string Status { get; set; }
        public Exception Error { get; set; }
        public string Message { get; set; }
        public bool UpdatesFound { get { return Updates.Count > 0; } }
        /// <summary>
        /// The list is created on first read, so Updates never returns null unless it has been set
        /// to null explicitly.
        /// </summary>
        public List<ProductDevice> Updates { get { return _updates ?? (_updates = new List<ProductDevice>()); } set { _updates = value; } }
        public TorritixUpdate TorritixUpdate { get; set; }
    }
}
