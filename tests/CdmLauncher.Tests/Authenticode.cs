using System;
using System.IO;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Nist;
using PkcsObjectIdentifiers = Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;

namespace CdmLauncher.Tests
{
    /// <summary>
    /// Test helpers: signs a PE file with an Authenticode signature of a fresh self-signed certificate
    /// (so the launcher's log4net check can pass), and writes the launch certificate.
    /// </summary>
    internal static class Authenticode
    {
        internal static void Sign(string path)
        {
            var pair = KeyPair();
            var certificate = Certificate(pair, "CN=CdmLauncher test signer", false);
            var image = File.ReadAllBytes(path);
            int pe = BitConverter.ToInt32(image, 0x3C);
            int optional = pe + 24;
            int checksum = optional + 64;
            int directory = optional + (BitConverter.ToUInt16(image, optional) == 0x20B ? 112 : 96) + 32;
            int table = (image.Length + 7) & ~7;
            Array.Resize(ref image, table);

            var digest = DigestUtilities.GetDigest("SHA256");
            digest.BlockUpdate(image, 0, checksum);
            digest.BlockUpdate(image, checksum + 4, directory - checksum - 4);
            digest.BlockUpdate(image, directory + 8, table - directory - 8);
            var indirect = new DerSequence(
                new DerSequence(new DerObjectIdentifier("1.3.6.1.4.1.311.2.1.15"), DerNull.Instance),
                new DigestInfo(new AlgorithmIdentifier(NistObjectIdentifiers.IdSha256, DerNull.Instance), DigestUtilities.DoFinal(digest)));
            byte[] encoded = indirect.GetDerEncoded();
            int header = 2 + ((encoded[1] & 0x80) != 0 ? encoded[1] & 0x7F : 0);
            var contentDigest = DigestUtilities.GetDigest("SHA256");
            contentDigest.BlockUpdate(encoded, header, encoded.Length - header);
            var contentType = new DerObjectIdentifier("1.3.6.1.4.1.311.2.1.4");
            var attributes = new DerSet(
                new Org.BouncyCastle.Asn1.Cms.Attribute(CmsAttributes.ContentType, new DerSet(contentType)),
                new Org.BouncyCastle.Asn1.Cms.Attribute(CmsAttributes.MessageDigest, new DerSet(new DerOctetString(DigestUtilities.DoFinal(contentDigest)))));
            var signer = SignerUtilities.GetSigner("SHA256withRSA");
            signer.Init(true, pair.Private);
            byte[] signed = attributes.GetEncoded(Asn1Encodable.Der);
            signer.BlockUpdate(signed, 0, signed.Length);
            var sha256 = new AlgorithmIdentifier(NistObjectIdentifiers.IdSha256, DerNull.Instance);
            var signerInfo = new SignerInfo(
                new SignerIdentifier(new IssuerAndSerialNumber(certificate.IssuerDN, certificate.SerialNumber)),
                sha256, attributes, new AlgorithmIdentifier(PkcsObjectIdentifiers.RsaEncryption, DerNull.Instance), new DerOctetString(signer.GenerateSignature()), null);
            var signedData = new SignedData(new DerSet(sha256), new ContentInfo(contentType, indirect),
                new DerSet(X509CertificateStructure.GetInstance(certificate.GetEncoded())), null, new DerSet(signerInfo));
            byte[] pkcs7 = new ContentInfo(CmsObjectIdentifiers.SignedData, signedData).GetDerEncoded();
            int length = (8 + pkcs7.Length + 7) & ~7;

            using (var file = new FileStream(path, FileMode.Create))
            {
                Array.Copy(BitConverter.GetBytes(table), 0, image, directory, 4);
                Array.Copy(BitConverter.GetBytes(length), 0, image, directory + 4, 4);
                file.Write(image, 0, image.Length);
                var entry = new byte[length];
                Array.Copy(BitConverter.GetBytes(length), 0, entry, 0, 4);
                Array.Copy(BitConverter.GetBytes((ushort)0x200), 0, entry, 4, 2);
                Array.Copy(BitConverter.GetBytes((ushort)2), 0, entry, 6, 2);
                Array.Copy(pkcs7, 0, entry, 8, pkcs7.Length);
                file.Write(entry, 0, entry.Length);
            }
        }

        internal static AsymmetricCipherKeyPair KeyPair()
        {
            var keys = new Org.BouncyCastle.Crypto.Generators.RsaKeyPairGenerator();
            keys.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            return keys.GenerateKeyPair();
        }

        internal static Org.BouncyCastle.X509.X509Certificate Certificate(AsymmetricCipherKeyPair pair, string subject, bool authority)
        {
            var name = new X509Name(subject);
            var generator = new Org.BouncyCastle.X509.X509V3CertificateGenerator();
            generator.SetSerialNumber(Org.BouncyCastle.Math.BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(30));
            generator.SetPublicKey(pair.Public);
            generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(authority));
            return generator.Generate(new Org.BouncyCastle.Crypto.Operators.Asn1SignatureFactory("SHA256WITHRSA", pair.Private));
        }
    }

    /// <summary>The launch certificate: self-signed CA-capable, CN = this host, PFX without password.</summary>
    internal static class LaunchCertificate
    {
        internal static void Write(string path, string host)
        {
            var pair = Authenticode.KeyPair();
            var certificate = Authenticode.Certificate(pair, "CN=" + host, true);
            var store = new Org.BouncyCastle.Pkcs.Pkcs12StoreBuilder().Build();
            store.SetKeyEntry(host, new Org.BouncyCastle.Pkcs.AsymmetricKeyEntry(pair.Private), new[] { new Org.BouncyCastle.Pkcs.X509CertificateEntry(certificate) });
            using (var file = File.Create(path))
            {
                store.Save(file, new char[0], new SecureRandom());
            }
        }
    }
}
