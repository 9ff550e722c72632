/*
 * Data holders for a driver list, where each entry pairs a device name with its problem code as
 * text.
 */
namespace MelleTro.Model.HwTest
{
    public class DriverInfo
    {
        public string DIAG_HEADER_DRIVER_NAME { get; set; }

        public string DIAG_HEADER_DRIVER_ERRORCODE { get; set; }
    }

    public class DriverInfoList
    {
        public System.Collections.Generic.List<DriverInfo> DIAG_HEADER_DRIVERLIST { get; set; }
    }
}
