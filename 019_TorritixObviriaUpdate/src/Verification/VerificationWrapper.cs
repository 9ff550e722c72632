using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Verification;

namespace Torritix.Obviria.Verification
{
    /// <summary>
    /// A file signed for this service carries, after its content, an RSA SHA-256 signature of that
    /// content, the signature's length (4 bytes, little endian) and the marker "TXSIG001".
    /// </summary>
    public static class SignedFile
    {
        public static readonly byte[] Marker = Encoding.ASCII.GetBytes("TXSIG001");

        /// <summary>True when the file's signature was made by the key of the given certificate.</summary>
        public static bool IsSignedBy(string filePath, X509Certificate2 certificate)
        {
            var bytes = File.ReadAllBytes(filePath);
            int tail = Marker.Length + sizeof(int);
            if (bytes.Length < tail || !bytes.Skip(bytes.Length - Marker.Length).SequenceEqual(Marker))
                return false;
            int length = BitConverter.ToInt32(bytes, bytes.Length - tail);
            int contentLength = bytes.Length - tail - length;
            if (length <= 0 || contentLength < 0)
                return false;
            var signature = new byte[length];
            Array.Copy(bytes, contentLength, signature, 0, length);
            using (var rsa = certificate.GetRSAPublicKey())
                return rsa != null && rsa.VerifyData(bytes, 0, contentLength, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
    }
}

namespace Torritix.Obviria.Update.Verification
{
    public static class VerificationWrapper
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(VerificationWrapper));

        /// <summary>
        /// True only when the file is signed by the certificate this machine trusts (setting
        /// Catalog/TrustedSignerCertificate); any failure counts as not signed.
        /// </summary>
        public static bool SafeIsTorritixSigned(string filePath)
        {
            try
            {
                var certificatePath = (string) ServiceCfg.Catalog.TrustedSignerCertificate;
                if (!File.Exists(certificatePath))
                {
                    _Logger.Warn($"No trusted signer certificate at {certificatePath}");
                    return false;
                }
                using (var certificate = new X509Certificate2(certificatePath))
                    return SignedFile.IsSignedBy(filePath, certificate);
            }
            catch (Exception e)
            {
                _Logger.Warn($"Signature of {filePath} could not be verified: {e.Message}");
                return false;
            }
        }
    }
}
