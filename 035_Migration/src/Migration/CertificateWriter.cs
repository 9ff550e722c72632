/*
 * Generates a new 2048-bit RSA key pair, builds a self-signed X.509 v3 certificate around it, and
 * writes the certificate and private key as PEM text files into a target folder. CreateCertificate
 * runs the steps in order: create the folder if needed, generate keys, build and sign the
 * certificate, then write both files. Issuer and subject share one distinguished name. The serial
 * number is random, and the certificate holds a single subject alternative name chosen from the
 * route policy's current connection method.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Utilities;
using System;
using System.IO;
using System.Linq;

namespace Migration
{
    public static class CertificateWriter
    {

        /// <summary>
        /// Key size in bits, handed to the RSA generator through KeyGenerationParameters in
        /// getKeyPair.
        /// </summary>
        private const int KEY_STRENGTH = 2048;                      // Sets the SSL key strength
        private const string IssuerName = "CN=CdmCA";
        private const string certificateFile = "certificate.cer";
        private const string privateKeyFile = "privatekey.key";
        private static readonly ILogger logger = LogManager.Instance.GetLogger(null);
        /// <summary>
        /// Passed with each Debug call so log entries are attributed to this class.
        /// </summary>
        private static readonly Type caller = typeof(CertificateWriter);

        /// <summary>
        /// Produces a self-signed certificate and its private key in the PEM format
        /// inside the given folder.
        /// </summary>
        public static void CreateCertificate(string certificateLocation, string clientHostNameOrIP, string storeIP)
        {
            logger.Debug(caller, "Entering certificate generation code for Rclone");
            if (!Directory.Exists(certificateLocation)) {
                DirectoryInfo di = Directory.CreateDirectory(certificateLocation);
            }
            // The tuple holds the private key in Item1 and the public key in Item2. The calls
            // below rely on that order: the private key signs and is written to disk, and the
            // public key goes into the certificate.
            var keyPairs = getKeyPair();
            var certificate = createSelfSignedCertificate(keyPairs.Item1, keyPairs.Item2, clientHostNameOrIP, storeIP);
            var certificate_path = Path.Combine(certificateLocation, certificateFile);
            var private_key_path = Path.Combine(certificateLocation, privateKeyFile);
            // The certificate path is passed as the public_key_path parameter, so the certificate
            // file is the one described as the public key in the logs.
            writeCertificateToFiles(certificate, certificate_path, private_key_path , keyPairs.Item1);
        }

        private static void writeCertificateToFiles(X509Certificate generatedCertificate, string public_key_path, string private_key_path, AsymmetricKeyParameter privateKey)
        {
            StringWriter sw = new StringWriter();
            PemWriter pw = new PemWriter(sw);
            pw.WriteObject(generatedCertificate);
            // Flushing pushes any buffered PEM text into the StringWriter before ToString reads
            // it.
            pw.Writer.Flush();

            string certificate_text = sw.ToString();

            // Any earlier file at this path is removed first, so each run leaves only the newly
            // generated certificate.
            if (File.Exists(public_key_path))
            {
                File.Delete(public_key_path);
            }
            File.WriteAllText(public_key_path, certificate_text);
            logger.Debug(caller, $"Succesfully written public key for rclone into the file <{public_key_path}>");

            if (File.Exists(private_key_path))
            {
                File.Delete(private_key_path);
            }
            // The using block disposes the writer, which closes the file once the key's PEM text
            // has been written.
            using (var textWriter = File.CreateText(private_key_path))
            {
                new PemWriter(textWriter).WriteObject(privateKey);
                textWriter.Flush();
            }
            logger.Debug(caller, $"Succesfully written private key for rclone into the file <{private_key_path}>");
        }

        private static X509Certificate createSelfSignedCertificate(AsymmetricKeyParameter privateKey, AsymmetricKeyParameter publicKey, string clientHostNameOrIP, string storeIP)
        {


            // BouncyCastle implementation of x509name differes from microsoft certificate
            X509Name issuerName = new X509Name(IssuerName);
            // The subject uses the same name as the issuer, and the certificate is signed with its
            // own key, which makes it self-signed.
            X509Name subjectName = new X509Name(IssuerName);

            // Signature with sha256, for example there is sha1 wich is breakable.
            ISignatureFactory signatureFactory = getSignatureFactory(privateKey);
            // BouncyCastle implementation of x509 certificate v3 friendly with x509 generator.
            X509V3CertificateGenerator certificateGenerator = new X509V3CertificateGenerator();
            populateCertificateGeneratorWithProperties(publicKey, issuerName, subjectName, certificateGenerator);
            addDNSAndEventuallyIPAlternativeNames(certificateGenerator, clientHostNameOrIP, storeIP);
            return certificateGenerator.Generate(signatureFactory);
        }

        private static ISignatureFactory getSignatureFactory(AsymmetricKeyParameter privateKey)
        {
            // EC keys get ECDSA with SHA-256, and every other key gets SHA-256 with RSA. Keys from
            // getKeyPair are RSA, so the second branch is the one taken here.
            if (privateKey as ECPrivateKeyParameters != null)
            {
                return new Asn1SignatureFactory(Org.BouncyCastle.Asn1.X9.X9ObjectIdentifiers.ECDsaWithSha256.ToString(), privateKey);
            } else
            {
                return new Asn1SignatureFactory(PkcsObjectIdentifiers.Sha256WithRsaEncryption.ToString(), privateKey);

            }
        }

        /// <summary>
        /// The Subject Alternative Name extension allows identities to be bound to the subject of
        /// the certificate. These identities may be included in addition to or in place of the
        /// identity in the subject field of the certificate.
        /// </summary>
        private static void addDNSAndEventuallyIPAlternativeNames(X509V3CertificateGenerator certificateGenerator, string clientHostNameOrIP, string storeIP)
        {
            IPeerConnection peerConnection = RoutePolicy.GetConnection();
            AddressKind addressKind = peerConnection.ConnectionMethod;
            Asn1Encodable[] subjectAlternativeNames;
            // The branch depends on the enum value's name. For a Hostname connection, the DNS name
            // is storeIP plus ".Local", so storeIP "store1" gives "store1.Local". Any other
            // connection method puts clientHostNameOrIP in as an IP address entry.
            if (addressKind.ToString() == "Hostname")
            {
                subjectAlternativeNames = new Asn1Encodable[1];
                subjectAlternativeNames[0] = new GeneralName(GeneralName.DnsName, storeIP + ".Local");
            }
            else
            {
                subjectAlternativeNames = new Asn1Encodable[1];
                subjectAlternativeNames[0] = new GeneralName(GeneralName.IPAddress, clientHostNameOrIP);
            }
            var subjectAlternativeNamesExtension = new DerSequence(subjectAlternativeNames);
            // The extension is marked non-critical (false), and its value is a DER sequence
            // holding the one general name built above.
            certificateGenerator.AddExtension(X509Extensions.SubjectAlternativeName.Id, false, subjectAlternativeNamesExtension);
        }
        private static void populateCertificateGeneratorWithProperties(AsymmetricKeyParameter publicKey, X509Name issuerName, X509Name subjectName, X509V3CertificateGenerator certificateGenerator)
        {
            SecureRandom serialNumberRandom = new SecureRandom(new CryptoApiRandomGenerator());
            // The serial is drawn uniformly from 1 to Int64.MaxValue, so it is always positive and
            // fits in eight bytes.
            BigInteger serialNumber = BigIntegers.CreateRandomInRange(BigInteger.One, BigInteger.ValueOf(Int64.MaxValue), serialNumberRandom);
            certificateGenerator.SetSerialNumber(serialNumber);
            certificateGenerator.SetIssuerDN(issuerName);
            certificateGenerator.SetSubjectDN(subjectName);
            // The validity window runs from one year before generation to one year after, two
            // years in total, both in UTC.
            certificateGenerator.SetNotBefore(DateTime.UtcNow.AddYears(-1));
            certificateGenerator.SetNotAfter(DateTime.UtcNow.AddYears(1));
            certificateGenerator.SetPublicKey(publicKey);
        }

        private static Tuple<AsymmetricKeyParameter, AsymmetricKeyParameter> getKeyPair()
        {
            var keyGenerationParameters = new KeyGenerationParameters(new SecureRandom(), KEY_STRENGTH);
            var keyPairGenerator = new RsaKeyPairGenerator();
            keyPairGenerator.Init(keyGenerationParameters);

            var keyPair = keyPairGenerator.GenerateKeyPair();
            // Private first, then public, matching how CreateCertificate reads Item1 and Item2.
            return new Tuple<AsymmetricKeyParameter, AsymmetricKeyParameter>(keyPair.Private, keyPair.Public);
            
        }

    }
}
