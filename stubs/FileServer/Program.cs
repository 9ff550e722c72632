// Stand-in for the vendor's HTTPS file hosts: starts HttpsFileServer from the command line.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Torritix.Services.SupportAssist.SecurityUtility;

namespace FileServer
{
    internal static class Program
    {
        /// <summary>
        /// FileServer.exe &lt;folder&gt; &lt;port&gt; [pfx]: serves the folder on https://127.0.0.1:&lt;port&gt;/ until stopped
        /// (certificate: the given PKCS#12 file with empty password, else the agent's 127.0.0.1 certificate).
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: FileServer.exe <folder> <port> [certificate.pfx]");
                return 2;
            }
            var certificate = new X509Certificate2(args.Length > 2 ? args[2] : CertificateUtility.GetCertificate(Path.Combine(Path.GetTempPath(), "file-server.pfx"), "127.0.0.1"), string.Empty);
            using (var server = new HttpsFileServer(args[0], certificate, int.Parse(args[1])))
            {
                server.Start();
                Console.WriteLine("Serving {0} on https://127.0.0.1:{1}/", args[0], server.Port);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
