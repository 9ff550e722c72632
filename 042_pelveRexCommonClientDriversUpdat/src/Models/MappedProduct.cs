/*
 * Pairs a product name and code with a scan-enabled flag.
 */
namespace pelveRex.Common.Client.Drivers.Updates.Models
{
    public class MappedProduct
    {
        public string ProductName { get; set; }
        public string ProductCode { get; set; }
        public bool IsScanEnabled { get; set; }
    }
}
