/*
 * Resolves the machine's product in a downloaded "Products" catalog, then fetches the matching
 * driver and device catalogs into the scan result. ValidateScanEnabled requires a service tag,
 * downloads the catalog and passes the scanned system ID to GetProduct. GetProduct reads the model
 * name from WMI through GetProductCode and tries up to four XPath queries, from most to least
 * specific. AssignProductId copies the matched product's attributes onto the InventoryResult, and
 * the product ID and driver logic version it sets are then used to request the Drivers and Devices
 * documents.
 */
using pelveRex.Common.Client.Core;
using pelveRex.Common.Client.Drivers.Models;
using pelveRex.Common.Client.Drivers.Scan.ValidateScan.Exceptions;
using System;
using System.Collections.Generic;
using System.Management;
using System.Xml;

namespace pelveRex.Common.Client.Drivers.Scan.ValidateScan
{
    /// <summary>
    /// class to validate scan.
    /// </summary>
    public class ValidateScan
    {
        /// <summary>
        /// To validate scan
        /// </summary>
        public InventoryResult ValidateScanEnabled(InventoryResult scanResult)
        {
            Dictionary<string, string> ProductDetails = null;
            XmlDocument v_ProductXml = null;

            // Only the presence of a service tag is checked; its value is not used further here.
            if (string.IsNullOrEmpty((ServiceTagInformation.GetServiceTag())))
            {
                throw new Exception("Service Tag Not Found");
            }
             v_ProductXml = DownloadHelper.GetXmlDocument(new DownloadXMLParam("Products", false), false);

            // GetProduct returns null when no query matches. That leaves ProductID as it was,
            // which ends in the "Product Code Not Found" exception below if it was empty.
            ProductDetails = GetProduct(scanResult.SystemID, v_ProductXml);

            AssignProductId(ProductDetails, scanResult);

            // Reached with an empty ProductID when no product matched or the match had no ID
            // attribute. An ID attribute that is present but empty throws BiosIdMappingException
            // earlier instead.
            if (String.IsNullOrEmpty(scanResult.ProductID))
            {               
                throw new Exception("Product Code Not Found");
            }
            // Both requests depend on ProductID and DriverLogicVersion set by AssignProductId, so
            // they must stay after it. The ID is already lower-cased at this point.
            scanResult.xDriversDoc = DownloadHelper.GetXmlDocument(new DownloadXMLParam("Drivers", scanResult.DriverLogicVersion, scanResult.ProductID, false), false);
            scanResult.xDevicesDoc = DownloadHelper.GetXmlDocument(new DownloadXMLParam("Devices", scanResult.DriverLogicVersion, scanResult.ProductID, false), false);

            return scanResult;
        }

        /// <summary>
        /// Keys missing from the dictionary leave the corresponding scan-result properties at
        /// whatever value they already held.
        /// </summary>
        private void AssignProductId(Dictionary<string, string> dictionary, InventoryResult oScanResult)
        {
            if (dictionary != null && dictionary.ContainsKey("BiosID"))
            {
                if (dictionary["BiosID"] != null && !string.IsNullOrEmpty(dictionary["BiosID"].ToString()))
                    oScanResult.ProductID = dictionary["BiosID"].ToString().ToLower();
                else
                {
                    throw new BiosIdMappingException(oScanResult.SystemID);
                }

            }
            if (dictionary != null && dictionary.ContainsKey("ScanEnabled"))
            {
                // Exact, case-sensitive comparison: only "Y" enables scanning, while "y", "Yes" or
                // any other value sets it to false.
                oScanResult.ScanEnabled = dictionary["ScanEnabled"].ToString() == "Y" ? true : false;
            }
            if (dictionary != null && dictionary.ContainsKey("DriverLogicVersion"))
            {
                try
                {
                    int result;
                    // A non-numeric value such as "2a" fails TryParse and keeps the previous
                    // DriverLogicVersion rather than throwing.
                    if (int.TryParse(dictionary["DriverLogicVersion"].ToString(), out result))
                        oScanResult.DriverLogicVersion = result;
                }
                catch (Exception) { }
            }
        }

        private static String BaseURL
        {
            get
            {
                return DorreRaConfig.Url;
            }
        }

        /// <summary>
        /// Returns the attributes of the product found by a chain of fallbacks, or null if all of
        /// them fail. XPath contains() is a substring test, so a system ID "12" also matches a
        /// BiosSysID of "A123", and an empty model name matches every product.
        /// </summary>
        private Dictionary<string, string> GetProduct(string pBiosSysID, XmlDocument xDoc)
        {
            try
            {
                Dictionary<string, string> oProdData = new Dictionary<string, string>();

                string v_Name = GetProductCode();

                XmlNodeList v_node = xDoc.SelectNodes(string.Format("/Catalog/Product[contains(@BiosSysID,'{0}') and contains(@Name,'{1}')]", pBiosSysID, v_Name));
                // The loop body ends in return, so only the first node in document order is read
                // and each key is added at most once.
                foreach (XmlNode Productnode in v_node)
                {
                    if (Productnode.Attributes["ID"] != null)
                    {
                        oProdData.Add("BiosID", Productnode.Attributes["ID"].Value);
                    }
                    if (Productnode.Attributes["ScanEnabled"] != null)
                    {
                        oProdData.Add("ScanEnabled", Productnode.Attributes["ScanEnabled"].Value);
                    }
                    if (Productnode.Attributes["DriverLogicVersion"] != null)
                    {
                        oProdData.Add("DriverLogicVersion", Productnode.Attributes["DriverLogicVersion"].Value);
                    }

                    return oProdData;
                }

                // Second try: the model name with the "Torritix " prefix removed, for catalog
                // names that omit it.
                if (v_Name.Contains("Torritix "))
                {
                    // Example: a model "Torritix X5" is retried as "X5", still combined with the
                    // system ID.
                    v_Name = v_Name.Replace("Torritix ", "");
                    v_node = xDoc.SelectNodes(string.Format("/Catalog/Product[contains(@BiosSysID,'{0}') and contains(@Name,'{1}')]", pBiosSysID, v_Name));
                    foreach (XmlNode Productnode in v_node)
                    {
                        if (Productnode.Attributes["ID"] != null)
                        {
                            oProdData.Add("BiosID", Productnode.Attributes["ID"].Value);
                        }
                        if (Productnode.Attributes["ScanEnabled"] != null)
                        {
                            oProdData.Add("ScanEnabled", Productnode.Attributes["ScanEnabled"].Value);
                        }
                        if (Productnode.Attributes["DriverLogicVersion"] != null)
                        {
                            oProdData.Add("DriverLogicVersion", Productnode.Attributes["DriverLogicVersion"].Value);
                        }

                        return oProdData;
                    }
                }

                // The third try drops the model name and matches on the system ID alone.
                v_node = xDoc.SelectNodes(string.Format("/Catalog/Product[contains(@BiosSysID,'{0}')]", pBiosSysID));
                foreach (XmlNode Productnode in v_node)
                {
                    if (Productnode.Attributes["ID"] != null)
                    {
                        oProdData.Add("BiosID", Productnode.Attributes["ID"].Value);
                    }
                    if (Productnode.Attributes["ScanEnabled"] != null)
                    {
                        oProdData.Add("ScanEnabled", Productnode.Attributes["ScanEnabled"].Value);
                    }
                    if (Productnode.Attributes["DriverLogicVersion"] != null)
                    {
                        oProdData.Add("DriverLogicVersion", Productnode.Attributes["DriverLogicVersion"].Value);
                    }
                    return oProdData;
                }

                if (pBiosSysID.StartsWith("0"))
                {
                    // The last try strips one leading zero, so "0A1B" is searched as "A1B". Only a
                    // single character is removed, so "00A1" becomes "0A1".
                    v_node = xDoc.SelectNodes("/Catalog/Product[contains(@BiosSysID,'" + pBiosSysID.Substring(1) + "')]");
                    foreach (XmlNode Productnode in v_node)
                    {
                        if (Productnode.Attributes["ID"] != null)
                        {
                            oProdData.Add("BiosID", Productnode.Attributes["ID"].Value);
                        }
                        if (Productnode.Attributes["ScanEnabled"] != null)
                        {
                            oProdData.Add("ScanEnabled", Productnode.Attributes["ScanEnabled"].Value);
                        }
                        if (Productnode.Attributes["DriverLogicVersion"] != null)
                        {
                            oProdData.Add("DriverLogicVersion", Productnode.Attributes["DriverLogicVersion"].Value);
                        }
                        return oProdData;
                    }
                }

                return null;


            }
            catch (Exception)
            {
                throw;
            }
        }



        private string GetProductCode()
        {
            string v_prodCode = string.Empty;
            try
            {
                CustomManagementObjectSearcher v_MyComputer = null;
                // Queries the WMI class Win32_ComputerSystemProduct in the root\CIMV2 namespace
                // for the machine's product record.
                v_MyComputer = new CustomManagementObjectSearcher(@"\root\CIMV2", "SELECT * FROM Win32_ComputerSystemProduct ");

                if (v_MyComputer != null)
                    foreach (ManagementObject reading in v_MyComputer.Get())
                    {
                        // Each result overwrites the previous one, so with several instances the
                        // last Name wins. A null Name or no instances at all yields an empty
                        // string.
                        v_prodCode = reading["Name"] != null ? (string)reading["Name"] : string.Empty;
                    }
            }
            catch (Exception)
            {
                throw;
            }
            return v_prodCode;
        }
    }
}
