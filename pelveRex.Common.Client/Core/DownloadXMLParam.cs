namespace pelveRex.Common.Client.Core
{
    /// <summary>
    /// Names one catalog XML on the catalog server: a global catalog such as "Products", or a
    /// catalog of one product for one driver logic version such as "Drivers" and "Devices".
    /// </summary>
    public class DownloadXMLParam
    {
        public string CatalogName { get; }

        public int DriverLogicVersion { get; }

        public string ProductID { get; }

        /// <summary>
        /// The catalog is served gzip-compressed (".xml.gz").
        /// </summary>
        public bool IsCompressed { get; }

        public DownloadXMLParam(string catalogName, bool isCompressed)
            : this(catalogName, 0, null, isCompressed)
        {
        }

        public DownloadXMLParam(string catalogName, int driverLogicVersion, string productId, bool isCompressed)
        {
            CatalogName = catalogName;
            DriverLogicVersion = driverLogicVersion;
            ProductID = productId;
            IsCompressed = isCompressed;
        }

        /// <summary>
        /// Path below DorreRaConfig.Url: "Products.xml", or "{ProductID}/{DriverLogicVersion}/Drivers.xml".
        /// </summary>
        public string RelativePath
        {
            get
            {
                var file = CatalogName + (IsCompressed ? ".xml.gz" : ".xml");
                return string.IsNullOrEmpty(ProductID) ? file : ProductID + "/" + DriverLogicVersion + "/" + file;
            }
        }
    }
}
