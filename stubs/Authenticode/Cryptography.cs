// Stand-in for the Windows Authenticode check (WinVerifyTrust behind the Cryptography helper
// and its Rank levels), which this machine does not have. It is compiled into IxviDex and checks
// what can be checked here, with BouncyCastle:
//   Low      - the file is a PE image carrying a PKCS#7 signature, the signature verifies with the
//              signer's certificate and the signed digest equals the digest of the file;
//   High     - Low, and the signer's certificate is within its validity period now;
//   Critical - High, and the signer's chain builds to a root this machine trusts.
// An unsigned or unreadable file gives null; a signed file that fails a check gives a
// CertificateInfo with IsSigned false.
namespace Shared
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using Org.BouncyCastle.Asn1;
    using Org.BouncyCastle.Asn1.Cms;
    using Org.BouncyCastle.Asn1.X509;
    using Org.BouncyCastle.Cms;
    using Org.BouncyCastle.Crypto;
    using Org.BouncyCastle.Utilities;
    using Org.BouncyCastle.Security;
    using Org.BouncyCastle.X509;

    /// <summary>Level of the Authenticode check.</summary>
    public enum Rank
    {
        Low = 0,
        High = 1,
        Critical = 2,
    }

    public static class Cryptography
    {
        public static CertificateInfo VerifyFileWithAuthenticode(string filePath, Rank rank)
        {
            byte[] image;
            int checksumOffset, directoryOffset, tableOffset, tableSize;
            try
            {
                image = File.ReadAllBytes(filePath);
                if (!ReadLayout(image, out checksumOffset, out directoryOffset, out tableOffset, out tableSize))
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }

            SignedData signedData;
            SignerInfo signer;
            Org.BouncyCastle.X509.X509Certificate signerCert;
            try
            {
                // WIN_CERTIFICATE: length, revision, type (2 = PKCS#7 signed data), then the data.
                int length = BitConverter.ToInt32(image, tableOffset);
                if (BitConverter.ToUInt16(image, tableOffset + 6) != 2 || length <= 8 || length > tableSize)
                {
                    return null;
                }

                byte[] pkcs7 = new byte[length - 8];
                Array.Copy(image, tableOffset + 8, pkcs7, 0, pkcs7.Length);
                // The table is padded to 8 bytes: only the first DER object is the signature.
                signedData = SignedData.GetInstance(ContentInfo.GetInstance(new Asn1InputStream(pkcs7).ReadObject()).Content);
                signer = SignerInfo.GetInstance(signedData.SignerInfos[0]);
                IssuerAndSerialNumber id = IssuerAndSerialNumber.GetInstance(signer.SignerID.ID);
                signerCert = Certificates(signedData).First(c => c.IssuerDN.Equivalent(id.Name) && c.SerialNumber.Equals(id.SerialNumber.Value));
            }
            catch (Exception)
            {
                return null;
            }

            var info = new CertificateInfo
            {
                IssuerName = signerCert.IssuerDN.ToString(),
                SubjectName = signerCert.SubjectDN.ToString(),
                IssuedOn = signerCert.NotBefore.ToString("o", CultureInfo.InvariantCulture),
                IssuedTill = signerCert.NotAfter.ToString("o", CultureInfo.InvariantCulture),
                SerialNumber = signerCert.SerialNumber.ToString(16),
            };

            try
            {
                info.IsSigned = VerifyIntegrity(image, checksumOffset, directoryOffset, tableOffset, tableSize, signedData, signer, signerCert)
                    && (rank == Rank.Low || signerCert.IsValidNow)
                    && (rank != Rank.Critical || ChainIsTrusted(signedData, signerCert));
            }
            catch (Exception)
            {
                info.IsSigned = false;
            }

            return info;
        }

        public static bool ValidCert(CertificateInfo certificate)
        {
            if (certificate == null || !certificate.IsSigned)
            {
                return false;
            }

            DateTime from, till;
            return DateTime.TryParse(certificate.IssuedOn, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out from)
                && DateTime.TryParse(certificate.IssuedTill, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out till)
                && from.ToUniversalTime() <= DateTime.UtcNow && DateTime.UtcNow <= till.ToUniversalTime();
        }

        // Finds the checksum field, the security directory entry and the certificate table of a PE image.
        private static bool ReadLayout(byte[] image, out int checksumOffset, out int directoryOffset, out int tableOffset, out int tableSize)
        {
            checksumOffset = directoryOffset = tableOffset = tableSize = 0;
            if (image.Length < 0x40 || image[0] != 'M' || image[1] != 'Z')
            {
                return false;
            }

            int pe = BitConverter.ToInt32(image, 0x3C);
            if (pe <= 0 || pe + 24 + 2 > image.Length || BitConverter.ToUInt32(image, pe) != 0x00004550)
            {
                return false;
            }

            int optional = pe + 24;
            ushort magic = BitConverter.ToUInt16(image, optional);
            checksumOffset = optional + 64;
            directoryOffset = optional + (magic == 0x20B ? 112 : 96) + (4 * 8);
            if (directoryOffset + 8 > image.Length)
            {
                return false;
            }

            tableOffset = BitConverter.ToInt32(image, directoryOffset);
            tableSize = BitConverter.ToInt32(image, directoryOffset + 4);
            return tableSize > 8 && tableOffset > directoryOffset && (long)tableOffset + tableSize <= image.Length;
        }

        private static System.Collections.Generic.IEnumerable<Org.BouncyCastle.X509.X509Certificate> Certificates(SignedData signedData)
        {
            return signedData.Certificates.Cast<Asn1Encodable>().Select(c => new Org.BouncyCastle.X509.X509Certificate(X509CertificateStructure.GetInstance(c))).ToList();
        }

        private static bool VerifyIntegrity(byte[] image, int checksumOffset, int directoryOffset, int tableOffset, int tableSize, SignedData signedData, SignerInfo signer, Org.BouncyCastle.X509.X509Certificate signerCert)
        {
            // SpcIndirectDataContent ::= SEQUENCE { data, messageDigest DigestInfo }
            Asn1Sequence indirect = Asn1Sequence.GetInstance(signedData.EncapContentInfo.Content);
            DigestInfo signedDigest = DigestInfo.GetInstance(indirect[1]);

            // The image digest leaves out the checksum, the security directory entry and the
            // certificate table itself.
            IDigest digest = DigestUtilities.GetDigest(signedDigest.AlgorithmID.Algorithm);
            digest.BlockUpdate(image, 0, checksumOffset);
            digest.BlockUpdate(image, checksumOffset + 4, directoryOffset - checksumOffset - 4);
            digest.BlockUpdate(image, directoryOffset + 8, tableOffset - directoryOffset - 8);
            digest.BlockUpdate(image, tableOffset + tableSize, image.Length - tableOffset - tableSize);
            if (!Arrays.ConstantTimeAreEqual(DigestUtilities.DoFinal(digest), signedDigest.GetDigest()))
            {
                return false;
            }

            // The signer's messageDigest attribute covers the content octets of the indirect data
            // (its encoding without tag and length).
            byte[] encoded = indirect.GetDerEncoded();
            int headerLength = 2 + ((encoded[1] & 0x80) != 0 ? encoded[1] & 0x7F : 0);
            IDigest contentDigest = DigestUtilities.GetDigest(signer.DigestAlgorithm.Algorithm);
            contentDigest.BlockUpdate(encoded, headerLength, encoded.Length - headerLength);
            Org.BouncyCastle.Asn1.Cms.Attribute messageDigest = new Org.BouncyCastle.Asn1.Cms.AttributeTable(signer.AuthenticatedAttributes)[CmsAttributes.MessageDigest];
            if (messageDigest == null || !Arrays.ConstantTimeAreEqual(DigestUtilities.DoFinal(contentDigest), Asn1OctetString.GetInstance(messageDigest.AttrValues[0]).GetOctets()))
            {
                return false;
            }

            // The signature covers the DER encoding of the signed attributes.
            ISigner verifier = SignerUtilities.GetSigner(DigestUtilities.GetAlgorithmName(signer.DigestAlgorithm.Algorithm) + "with" + (signerCert.GetPublicKey() is Org.BouncyCastle.Crypto.Parameters.ECPublicKeyParameters ? "ECDSA" : "RSA"));
            verifier.Init(false, signerCert.GetPublicKey());
            byte[] attributes = signer.AuthenticatedAttributes.GetEncoded(Asn1Encodable.Der);
            verifier.BlockUpdate(attributes, 0, attributes.Length);
            return verifier.VerifySignature(signer.EncryptedDigest.GetOctets());
        }

        private static bool ChainIsTrusted(SignedData signedData, Org.BouncyCastle.X509.X509Certificate signerCert)
        {
            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                foreach (Org.BouncyCastle.X509.X509Certificate extra in Certificates(signedData))
                {
                    chain.ChainPolicy.ExtraStore.Add(new X509Certificate2(extra.GetEncoded()));
                }

                return chain.Build(new X509Certificate2(signerCert.GetEncoded()));
            }
        }
    }
}
