/*
 * Generates a 2048-bit RSA key pair, builds a two-day X.509 v3 certificate signed with that pair's
 * own private key for a given IP address and host name, and writes it into an output directory as
 * a password-protected PFX, a PEM certificate and a PEM private key. GenerateCertificates runs the
 * steps in order: random passphrase, key pair, certificate, PFX export, PEM export, then a
 * re-import of the PFX to read its hash. The key pair tuple is (private, public), so Item1 is the
 * private key and Item2 the public key. PFX export uses X509Certificate2 and falls back to a
 * BouncyCastle PKCS#12 store when the platform refuses to attach a private key.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;

using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace Migration
{
    /// <summary>
    ///     Creates a self-signed certificate with its PFX, public certificate and private key files.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class SelfSignedCertificateGenerator : ITimeProvider
    {
        /// <summary>
        /// RSA modulus size in bits, passed to the key generator in GenerateRsaKeyPair.
        /// </summary>
        private const int keyStrength = 2048;

        private const string proxyCA = "CN=CdmCA";
        private const string proxyClient = "CN=CdmEE";

        /// <summary>
        /// File names joined to outputDirectory; any existing file with the same name is deleted
        /// and rewritten on each run.
        /// </summary>
        private const string pfxFileName = "certificate.pfx";
        private const string publicKeyFileName = "certificate.cer";
        private const string privateKeyFileName = "privatekey.key";

        private static readonly ILogger TraceLog = LogManager.Instance.GetLogger(StringHolder.Text);
        private static readonly Type logSourceType = typeof(SelfSignedCertificateGenerator);

        /// <summary>
        /// Returns the full PFX path. passphrase opens that PFX, and certificateHash is the
        /// thumbprint read back from the written file.
        /// </summary>
        public string GenerateCertificates(string outputDirectory, string ipAddress, string hostName, out string passphrase, out string certificateHash)
        {
            // CreateDirectory also creates any missing parent directories.
            if (!Directory.Exists(outputDirectory))
                Directory.CreateDirectory(outputDirectory);

            string fileName;
            using (var ivGenerator = new IvGenerator())
            {
                passphrase = GenerateRandomPassphrase();
                var rsaKeypair = GenerateRsaKeyPair();
                // Item2 is the public key and Item1 the private key, matching the tuple order of
                // GenerateRsaKeyPair.
                var certificate = GenerateCertificate(rsaKeypair.Item2, rsaKeypair.Item1, ipAddress, hostName);
                fileName = Path.Combine(outputDirectory, pfxFileName);
                ExportPfxCertificateToFile(certificate, fileName, passphrase, rsaKeypair.Item1);
                var publicKeyFile = Path.Combine(outputDirectory, publicKeyFileName);
                var keyFile = Path.Combine(outputDirectory, privateKeyFileName);
                ExportPrivateKeyToFile(certificate, publicKeyFile, keyFile, rsaKeypair.Item1);
                // Must run after ExportPfxCertificateToFile, because it reads the PFX from disk
                // with the passphrase.
                certificateHash = GetHashOfCertificate(fileName, passphrase);
            }
            return fileName;
        }

        private string GenerateRandomPassphrase()
        {
            // Requests a 32-character passphrase drawn from the letters, digits and punctuation
            // listed.
            return RandomPasswordGenerator.Generate(32, "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz1234567890!@#$%^&*()+-_'?:,.{}[]~");
        }

        /// <summary>
        /// Imports every certificate in the PFX and takes the first. GetCertHashString gives the
        /// SHA-1 hash of the whole DER certificate as hex, not a hash of the public key alone.
        /// </summary>
        private string GetHashOfCertificate(string filePath, string password)
        {
            TraceLog.Debug(logSourceType, "GetHashOfCertificate - START: import PFX file with password");
            var certificates = new X509Certificate2Collection();
            // PersistKeySet keeps the imported private key in the key store instead of discarding
            // it when the collection is released.
            certificates.Import(filePath, password, X509KeyStorageFlags.PersistKeySet);
            TraceLog.Debug(logSourceType, "GetHashOfCertificate - END: import PFX file with password");

            TraceLog.Debug(logSourceType, "GetHashOfCertificate - fetching hash of public key");
            var certificateHash = certificates[0].GetCertHashString();

            return certificateHash;
        }

        /// <summary>
        /// Rebuilds the private key in CRT form, attaches it to a .NET certificate, exports a PFX
        /// protected by the passphrase, and writes it over fileName.
        /// </summary>
        private static void ExportPfxCertificateToFile(X509Certificate certificate, string fileName, string passphrase,
            RsaKeyParameters rsaPrivateParams)
        {
            var privateKeyInfo = PrivateKeyInfoFactory.CreatePrivateKeyInfo(rsaPrivateParams);
            var certificate2 = new X509Certificate2(certificate.GetEncoded());
            // A PKCS#1 RSAPrivateKey has nine fields: version, modulus, public exponent, private
            // exponent, prime1, prime2, exponent1, exponent2 and coefficient. Any other count is
            // rejected before the fields are read.
            var asn1Sequence = (Asn1Sequence)Asn1Object.FromByteArray(privateKeyInfo.ParsePrivateKey().GetDerEncoded());
            if (asn1Sequence.Count != 9) 
                throw new PemException("Malformed sequence in RSA private key");
            
            var privateKeyStructure = RsaPrivateKeyStructure.GetInstance(asn1Sequence);
            // DotNetUtilities.ToRSA needs the full CRT parameter set to build a .NET RSA key.
            var rsaPrivateCrtKeyParameters = new RsaPrivateCrtKeyParameters(
                privateKeyStructure.Modulus,
                privateKeyStructure.PublicExponent,
                privateKeyStructure.PrivateExponent,
                privateKeyStructure.Prime1,
                privateKeyStructure.Prime2,
                privateKeyStructure.Exponent1,
                privateKeyStructure.Exponent2,
                privateKeyStructure.Coefficient);
            byte[] array;
            try
            {
                // certificate2 was built from the DER bytes alone, so it holds no private key
                // until this assignment.
                certificate2.PrivateKey = DotNetUtilities.ToRSA(rsaPrivateCrtKeyParameters);
                array = certificate2.Export(X509ContentType.Pfx, passphrase);
            }
            catch (PlatformNotSupportedException)
            {
                // Mono cannot attach a private key to an X509Certificate2; BouncyCastle writes the
                // same certificate and key as the PFX.
                var store = new Org.BouncyCastle.Pkcs.Pkcs12StoreBuilder().Build();
                // A single alias, "certificate", holds the key and a chain made of just this one
                // certificate.
                store.SetKeyEntry("certificate", new Org.BouncyCastle.Pkcs.AsymmetricKeyEntry(rsaPrivateCrtKeyParameters), new[] { new Org.BouncyCastle.Pkcs.X509CertificateEntry(certificate) });
                using (var pfxStream = new MemoryStream())
                {
                    // SecureRandom supplies the salts the PKCS#12 encoder uses for encryption and
                    // its MAC.
                    store.Save(pfxStream, passphrase.ToCharArray(), new Org.BouncyCastle.Security.SecureRandom());
                    array = pfxStream.ToArray();
                }
            }
            if (File.Exists(fileName))
                File.Delete(fileName);

            File.WriteAllBytes(fileName, array);
        }

        /// <summary>
        /// Writes the certificate, not the bare public key, as PEM to publicKeyFile, and the RSA
        /// private key as PEM to filePath.
        /// </summary>
        private static void ExportPrivateKeyToFile(X509Certificate certificate, string publicKeyFile, string filePath,
            RsaKeyParameters rsaPrivateParams)
        {
            var stringWriter = new StringWriter();
            var pemWriter = new PemWriter(stringWriter);
            pemWriter.WriteObject(certificate);
            pemWriter.Writer.Flush();
            var text = stringWriter.ToString();
            if (File.Exists(publicKeyFile))
                File.Delete(publicKeyFile);

            File.WriteAllText(publicKeyFile, text);
            if (File.Exists(filePath))
                File.Delete(filePath);

            // The private key is streamed straight to the file, while the certificate PEM goes
            // through a string first.
            using (var textWriter = File.CreateText(filePath))
            {
                pemWriter = new PemWriter(textWriter);
                pemWriter.WriteObject(rsaPrivateParams);
                pemWriter.Writer.Flush();
            }
        }

        /// <summary>
        /// The certificate gets issuer CN=CdmCA and subject CN=CdmEE, and it is signed with the
        /// private key that matches its own public key.
        /// </summary>
        private X509Certificate GenerateCertificate(AsymmetricKeyParameter publicKeyParam,
            AsymmetricKeyParameter privateKeyParam, string ipAddress, string hostName)
        {
            var subjectName = new X509Name("CN=CdmCA");
            var subjectName2 = new X509Name("CN=CdmEE");
            var signatureFactory = GetISignatureFactory(privateKeyParam);
            var purposes = new[]
            {
                KeyPurposeID.IdKPServerAuth ,
                KeyPurposeID.IdKPClientAuth
            };
            var x509V3CertificateGenerator = new X509V3CertificateGenerator();
            PopulateCertificate(publicKeyParam, subjectName, subjectName2, x509V3CertificateGenerator);
            PopulateExtension(publicKeyParam, purposes, x509V3CertificateGenerator, ipAddress, hostName);
            return x509V3CertificateGenerator.Generate(signatureFactory);
        }

        private static ISignatureFactory GetISignatureFactory(AsymmetricKeyParameter privateKeyParam)
        {
            ISignatureFactory result;
            // Only an EC private key selects ECDSA with SHA-256. The RSA keys from
            // GenerateRsaKeyPair take the SHA-256 with RSA branch.
            if (privateKeyParam is ECPrivateKeyParameters)
                result = new Asn1SignatureFactory(X9ObjectIdentifiers.ECDsaWithSha256.ToString(), privateKeyParam);
            else
                result = new Asn1SignatureFactory(PkcsObjectIdentifiers.Sha256WithRsaEncryption.ToString(), privateKeyParam);

            return result;
        }

        private static void PopulateCertificate(AsymmetricKeyParameter publicKeyParam, X509Name subjectName,
            X509Name issuerDN, X509V3CertificateGenerator certificateGenerator)
        {
            // The argument named subjectName sets the issuer and the one named issuerDN sets the
            // subject, so here CdmCA becomes the issuer and CdmEE the subject.
            certificateGenerator.SetIssuerDN(subjectName);
            certificateGenerator.SetSubjectDN(issuerDN);
            // Every certificate generated here gets serial number 1.
            certificateGenerator.SetSerialNumber(BigInteger.ValueOf(1L));
            // The window spans two days around generation time. For example, a certificate made at
            // noon on day 10 is valid from noon on day 9 to noon on day 11.
            certificateGenerator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certificateGenerator.SetNotAfter(DateTime.UtcNow.AddDays(1));
            certificateGenerator.SetPublicKey(publicKeyParam);
        }

        private static void PopulateExtension(AsymmetricKeyParameter publicKeyParam, KeyPurposeID[] purposes,
            X509V3CertificateGenerator certificateGenerator, string ipAddress, string hostName)
        {
            // The subject alternative names are the IP address and the host name with ".Local"
            // appended, so "srv01" becomes "srv01.Local".
            var generalNames = new Asn1Encodable[]
            {
                new GeneralName(GeneralName.IPAddress, ipAddress),
                new GeneralName(GeneralName.DnsName, hostName + ".Local"),
            };
            var asn1 = new DerSequence(generalNames);

            // KeyUsage, AuthorityKeyIdentifier, BasicConstraints and SubjectAlternativeName are
            // marked critical. SubjectKeyIdentifier and ExtendedKeyUsage are not.
            certificateGenerator.AddExtension(X509Extensions.KeyUsage, true,
                new KeyUsage(KeyUsage.DigitalSignature));
            // The authority and subject key identifiers both come from the same public key, so
            // they match, as they do for a certificate signed with its own key.
            certificateGenerator.AddExtension(X509Extensions.AuthorityKeyIdentifier.Id, true,
                new AuthorityKeyIdentifierStructure(publicKeyParam));
            certificateGenerator.AddExtension(X509Extensions.SubjectKeyIdentifier, false,
                new SubjectKeyIdentifierStructure(publicKeyParam));
            // BasicConstraints(false) marks the certificate as not a CA.
            certificateGenerator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(false));
            certificateGenerator.AddExtension(X509Extensions.ExtendedKeyUsage.Id, false,
                new ExtendedKeyUsage(purposes));
            certificateGenerator.AddExtension(X509Extensions.SubjectAlternativeName, true, asn1);
        }

        /// <summary>
        /// Returns the private key first and the public key second.
        /// </summary>
        private static Tuple<RsaKeyParameters, RsaKeyParameters> GenerateRsaKeyPair()
        {
            var rsaKeyPairGenerator = new RsaKeyPairGenerator();
            // A new SecureRandom is seeded for each key pair.
            rsaKeyPairGenerator.Init(new KeyGenerationParameters(new SecureRandom(), keyStrength));
            var asymmetricCipherKeyPair = rsaKeyPairGenerator.GenerateKeyPair();
            return new Tuple<RsaKeyParameters, RsaKeyParameters>((RsaKeyParameters)asymmetricCipherKeyPair.Private, (RsaKeyParameters)asymmetricCipherKeyPair.Public);
        }
    }
}
