using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Torritix.Services.DordeTor.SecurityUtility
{
    /// <summary>
    /// Server-certificate check of the web-socket client: the server must present the certificate found at the
    /// path the agent hands out in its launch arguments (its .pfx, or the .cer beside it).
    /// </summary>
    public static class CertificateUtilityExtn
    {
        public static bool ValidateCertificate(string certificatePath, X509Certificate certificate, X509Chain chain, string hostName)
        {
            if (string.IsNullOrEmpty(certificatePath) || certificate == null)
            {
                return false;
            }
            try
            {
                var trusted = new X509Certificate2(certificatePath, string.Empty);
                return trusted.RawData.SequenceEqual(certificate.GetRawCertData());
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
