using System;
using System.Configuration;
using System.IO;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Torritix.Services.SupportAssist.SecurityUtility
{
    public static partial class CertificateUtility
    {
        private static readonly object CertificateLock = new object();

        /// <summary>
        /// Path of the agent's web-socket server certificate (PKCS#12, empty password), made once as a self-signed
        /// certificate named after this host (the CDM, 022 CdmClient, pins it to that name) with its public part beside it
        /// (.cer). The folder is appSetting "CertificateFolder" (default: Torritix\SupportAssistAgent\Certificates under the
        /// common application data).
        /// </summary>
        public static string GetCertificate()
        {
            string folder = ConfigurationManager.AppSettings["CertificateFolder"];
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "SupportAssistAgent", "Certificates");
            }
            return GetCertificate(Path.Combine(folder, "SupportAssistAgent.pfx"), System.Net.Dns.GetHostName());
        }

        /// <summary>
        /// A self-signed certificate for <paramref name="commonName"/> (127.0.0.1 and localhost as alternative names) at
        /// <paramref name="pfxPath"/>, made anew when missing or made for another name.
        /// </summary>
        public static string GetCertificate(string pfxPath, string commonName)
        {
            lock (CertificateLock)
            {
                string cerPath = Path.ChangeExtension(pfxPath, ".cer");
                if (File.Exists(pfxPath) && File.Exists(cerPath) && new System.Security.Cryptography.X509Certificates.X509Certificate2(cerPath).GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.SimpleName, false) == commonName)
                {
                    return pfxPath;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(pfxPath));

                var random = new SecureRandom();
                var keyGenerator = new RsaKeyPairGenerator();
                keyGenerator.Init(new KeyGenerationParameters(random, 2048));
                AsymmetricCipherKeyPair keys = keyGenerator.GenerateKeyPair();

                var name = new X509Name("CN=" + commonName);
                var generator = new X509V3CertificateGenerator();
                generator.SetSerialNumber(BigInteger.ProbablePrime(120, random));
                generator.SetIssuerDN(name);
                generator.SetSubjectDN(name);
                generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
                generator.SetNotAfter(DateTime.UtcNow.AddYears(5));
                generator.SetPublicKey(keys.Public);
                generator.AddExtension(X509Extensions.SubjectAlternativeName, false,
                    new GeneralNames(new[] { new GeneralName(GeneralName.IPAddress, "127.0.0.1"), new GeneralName(GeneralName.DnsName, "localhost") }));
                X509Certificate certificate = generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", keys.Private, random));

                var store = new Pkcs12StoreBuilder().Build();
                store.SetKeyEntry("SupportAssistAgent", new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(certificate) });
                using (var stream = new MemoryStream())
                {
                    store.Save(stream, new char[0], random);
                    File.WriteAllBytes(pfxPath, stream.ToArray());
                }
                File.WriteAllBytes(cerPath, certificate.GetEncoded());
                return pfxPath;
            }
        }
    }
}
