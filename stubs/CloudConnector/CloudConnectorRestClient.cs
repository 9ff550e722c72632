// Stand-in for the vendor's cloud connector REST client (a vendor web service that cannot be had
// here). It answers the accession number configured for this machine (app setting
// "CloudConnector.AccessionNumber" of the host program), or "" when none is configured; it calls
// no server.
using System.Configuration;

namespace CloudConnector
{
    public class CloudConnectorRestClient
    {
        public string GetAccessionNumber()
        {
            return ConfigurationManager.AppSettings["CloudConnector.AccessionNumber"] ?? string.Empty;
        }
    }
}
