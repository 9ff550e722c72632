// Stand-in for the vendor's web service hosts: runs the stand-in web services on https://127.0.0.1:<port>
// (default 44300, the port the programs' AppSettings.config points at) with the agent's self-signed certificate.
// A second argument names a JSON file of the warranties the phone-home service knows:
// {"<ServiceTag>": [{"Status": "InWarranty", "ExpiryDate": "2027-06-30", "DisplayName": ".."}]}.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Torritix.Services.SupportAssist.SecurityUtility;

namespace TssWebServices
{
    public static class Program
    {
        public static X509Certificate2 LoadCertificate()
        {
            return new X509Certificate2(CertificateUtility.GetCertificate(Path.Combine(Path.GetTempPath(), "tss-web-services.pfx"), "127.0.0.1"), string.Empty, X509KeyStorageFlags.Exportable);
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 44300;
            var routes = new TssRoutes();
            if (args.Length > 1)
            {
                foreach (var warranty in Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(args[1])).Properties())
                    routes.Warranties[warranty.Name] = (Newtonsoft.Json.Linq.JArray)warranty.Value;
            }
            using (var server = new HttpsServer(LoadCertificate(), port, routes.Handle))
            {
                server.Start();
                Console.WriteLine("TssWebServices listening on " + server.BaseUrl + " (Enter stops)");
                if (Console.ReadLine() == null)
                {
                    // no console input (started in the background): serve until the process is ended
                    System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
                }
            }
        }
    }
}
