/*
 * Makes a new 2048-bit RSA key pair, builds an X.509 v3 certificate that is signed with that
 * pair's own private key, and writes it to disk three ways: a password-protected PFX, a PEM
 * certificate and a PEM private key. ExportCertificateFiles runs the whole flow. It first stores
 * issuer and subject in fields, then generates the keys, builds the certificate and calls the two
 * store methods. GenerateCertificate reads those fields, so it relies on ExportCertificateFiles
 * having set them. Any existing output files are deleted and rewritten.
 */
using System;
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

namespace Shared
{
	public sealed class SelfSignedCertificateGenerator
	{
		/// <summary>
		/// RSA modulus size in bits, passed to the key pair generator.
		/// </summary>
		private const int KeyStrength = 2048;

		private string ServerName;

		private string serverNameDomain;

		/// <summary>
		/// Set on each export call; GenerateCertificate parses it as a distinguished name.
		/// </summary>
		private string issuer;

		/// <summary>
		/// Used as the subject distinguished name, and as the PFX entry alias when BouncyCastle
		/// writes the PFX.
		/// </summary>
		private string subject;

		public SelfSignedCertificateGenerator(string serverName, string serverNameDomain)
		{
			this.ServerName = serverName;
			this.serverNameDomain = serverNameDomain;
		}

		public void ExportCertificateFiles(string certificateDirectory, string certificateFileName, string issuer, string subject, string certificatePassw)
		{
			if (!Directory.Exists(certificateDirectory))
			{
				Directory.CreateDirectory(certificateDirectory);
			}
			this.issuer = issuer;
			this.subject = subject;
			// Item1 is the private key and Item2 the public key, in the order GenerateKeyPairs
			// returns them.
			Tuple<RsaKeyParameters, RsaKeyParameters> keyPairs = this.GenerateKeyPairs();
			// The private key is the signer and the public key is what the certificate carries,
			// which makes the certificate self-signed.
			X509Certificate certificate = this.GenerateCertificate(keyPairs.Item1, keyPairs.Item2, this.ServerName, this.serverNameDomain);
			// For example, directory "certs" and name "server" give certs/server.pfx here, then
			// certs/server.cer and certs/server.key.
			string file = Path.Combine(certificateDirectory, certificateFileName + ".pfx");
			this.StoreCertificate(certificate, file, certificatePassw, keyPairs.Item1);
			string cerFilePath = Path.Combine(certificateDirectory, certificateFileName + ".cer");
			string keyFilePath = Path.Combine(certificateDirectory, certificateFileName + ".key");
			this.StoreCertificateAndKeyAsPem(certificate, cerFilePath, keyFilePath, keyPairs.Item1);
		}

		private void StoreCertificate(X509Certificate bouncyCertificate, string pfxPath, string pfxPassword, RsaKeyParameters privateKeyParameter)
		{
			PrivateKeyInfo privateKeyInfo = PrivateKeyInfoFactory.CreatePrivateKeyInfo(privateKeyParameter);
			X509Certificate2 certificate2 = new X509Certificate2(DotNetUtilities.ToX509Certificate(bouncyCertificate));
			// The key is re-encoded to DER and read back as an ASN.1 sequence. A PKCS#1 RSA
			// private key has nine elements: version, modulus, public exponent, private exponent,
			// two primes, two CRT exponents and the coefficient. Any other count is rejected.
			Asn1Sequence asn1Sequence = (Asn1Sequence)Asn1Object.FromByteArray(privateKeyInfo.ParsePrivateKey().GetDerEncoded());
			if (asn1Sequence.Count != 9)
			{
				throw new Exception("Malformed sequence in RSA private key");
			}
			RsaPrivateKeyStructure rsaPrivateKeyStructure = new RsaPrivateKeyStructure(asn1Sequence);
			// The key is rebuilt as CRT parameters, which is the form ToRSA and the PKCS#12 key
			// entry take.
			RsaPrivateCrtKeyParameters privateKeyParameter2 = new RsaPrivateCrtKeyParameters(rsaPrivateKeyStructure.Modulus, rsaPrivateKeyStructure.PublicExponent, rsaPrivateKeyStructure.PrivateExponent, rsaPrivateKeyStructure.Prime1, rsaPrivateKeyStructure.Prime2, rsaPrivateKeyStructure.Exponent1, rsaPrivateKeyStructure.Exponent2, rsaPrivateKeyStructure.Coefficient);
			byte[] pfxBytes;
			try
			{
				// Attaching the key to the .NET certificate makes Export include it in the PFX.
				certificate2.PrivateKey = DotNetUtilities.ToRSA(privateKeyParameter2);
				pfxBytes = certificate2.Export(X509ContentType.Pfx, pfxPassword);
			}
			catch (PlatformNotSupportedException)
			{
				// Mono cannot attach a private key to an X509Certificate2; BouncyCastle then
				// writes the same certificate and key as the PFX.
				Pkcs12Store store = new Pkcs12StoreBuilder().Build();
				// The chain holds only this one certificate, stored under the subject string as
				// alias.
				store.SetKeyEntry(this.subject, new AsymmetricKeyEntry(privateKeyParameter2), new[] { new X509CertificateEntry(bouncyCertificate) });
				using (MemoryStream pfxStream = new MemoryStream())
				{
					store.Save(pfxStream, pfxPassword.ToCharArray(), new SecureRandom());
					pfxBytes = pfxStream.ToArray();
				}
			}
			if (File.Exists(pfxPath))
			{
				File.Delete(pfxPath);
			}
			File.WriteAllBytes(pfxPath, pfxBytes);
		}

		private void StoreCertificateAndKeyAsPem(X509Certificate bouncyCertificate, string cerFilePath, string keyFilePath, RsaKeyParameters privateKeyParameter)
		{
			// The certificate is PEM-encoded in memory first and then written in one call.
			StringWriter stringWriter = new StringWriter();
			PemWriter pemWriter = new PemWriter(stringWriter);
			pemWriter.WriteObject(bouncyCertificate);
			pemWriter.Writer.Flush();
			string text = stringWriter.ToString();
			if (File.Exists(cerFilePath))
			{
				File.Delete(cerFilePath);
			}
			File.WriteAllText(cerFilePath, text);
			if (File.Exists(keyFilePath))
			{
				File.Delete(keyFilePath);
			}
			// The finally block closes the key file even if writing the PEM key throws.
			TextWriter keyWriter = File.CreateText(keyFilePath);
			try
			{
				PemWriter keyPemWriter = new PemWriter(keyWriter);
				keyPemWriter.WriteObject(privateKeyParameter);
				keyWriter.Flush();
			}
			finally
			{
				if (keyWriter != null)
				{
					keyWriter.Dispose();
				}
			}
		}

		/// <summary>
		/// Despite its name, subjectKeyPair receives only the public key. The DN strings must be in
		/// X509Name form, such as "CN=host".
		/// </summary>
		private X509Certificate GenerateCertificate(AsymmetricKeyParameter issuerPrivKey, AsymmetricKeyParameter subjectKeyPair, string serverName, string serverNameDomain)
		{
			X509Name issuerDN = new X509Name(this.issuer);
			X509Name subjectDN = new X509Name(this.subject);
			ISignatureFactory signatureFactory = GetSignatureFactory(issuerPrivKey);
			// These purposes go into the extended key usage extension, so the certificate is valid
			// for both TLS server and TLS client use.
			KeyPurposeID[] usages = new KeyPurposeID[2]
			{
				KeyPurposeID.IdKPServerAuth,
				KeyPurposeID.IdKPClientAuth
			};
			X509V3CertificateGenerator generator = new X509V3CertificateGenerator();
			this.AppendMandatoryFields(subjectKeyPair, issuerDN, subjectDN, generator);
			this.AppendAdditionalFields(subjectKeyPair, usages, generator, serverName, serverNameDomain);
			return generator.Generate(signatureFactory);
		}

		/// <summary>
		/// EC keys get ECDSA with SHA-256 and all other keys get SHA-256 with RSA; GenerateKeyPairs
		/// always supplies RSA.
		/// </summary>
		private ISignatureFactory GetSignatureFactory(AsymmetricKeyParameter issuerPrivKey)
		{
			if (issuerPrivKey is ECPrivateKeyParameters)
			{
				return new Asn1SignatureFactory(X9ObjectIdentifiers.ECDsaWithSha256.Id, issuerPrivKey);
			}
			return new Asn1SignatureFactory(PkcsObjectIdentifiers.Sha256WithRsaEncryption.Id, issuerPrivKey);
		}

		private void AppendMandatoryFields(AsymmetricKeyParameter subjectKeyPair, X509Name issuerDN, X509Name subjectDN, X509V3CertificateGenerator certGenerator)
		{
			certGenerator.SetIssuerDN(issuerDN);
			certGenerator.SetSubjectDN(subjectDN);
			// Every certificate generated here gets the same serial number, one.
			certGenerator.SetSerialNumber(BigInteger.One);
			// Validity runs from the current local time to 24 hours later.
			certGenerator.SetNotAfter(DateTime.Now.AddDays(1.0));
			certGenerator.SetNotBefore(DateTime.Now);
			certGenerator.SetPublicKey(subjectKeyPair);
		}

		private void AppendAdditionalFields(AsymmetricKeyParameter subjectKeyPair, KeyPurposeID[] usages, X509V3CertificateGenerator certGenerator, string serverName, string serverNameDomain)
		{
			// serverName is parsed as an IP address, and ".Local" is appended to the domain, so
			// "myhost" becomes the DNS name "myhost.Local".
			Asn1Encodable[] array = new Asn1Encodable[2]
			{
				new GeneralName(GeneralName.IPAddress, serverName),
				new GeneralName(GeneralName.DnsName, serverNameDomain + ".Local")
			};
			DerSequence extensionValue = new DerSequence(array);
			// Extensions added with true are marked critical, so a verifier that does not
			// understand them must reject the certificate.
			certGenerator.AddExtension(X509Extensions.KeyUsage.Id, true, new KeyUsage(KeyUsage.DigitalSignature));
			// The authority key identifier comes from the subject's own public key, because the
			// signer and the subject share one key pair.
			certGenerator.AddExtension(X509Extensions.AuthorityKeyIdentifier.Id, true, new AuthorityKeyIdentifierStructure(subjectKeyPair));
			certGenerator.AddExtension(X509Extensions.SubjectKeyIdentifier.Id, false, new SubjectKeyIdentifierStructure(subjectKeyPair));
			certGenerator.AddExtension(X509Extensions.BasicConstraints.Id, true, new BasicConstraints(cA: false));
			certGenerator.AddExtension(X509Extensions.ExtendedKeyUsage.Id, false, new ExtendedKeyUsage(usages));
			certGenerator.AddExtension(X509Extensions.SubjectAlternativeName, true, extensionValue);
		}

		private Tuple<RsaKeyParameters, RsaKeyParameters> GenerateKeyPairs()
		{
			RsaKeyPairGenerator rsaKeyPairGenerator = new RsaKeyPairGenerator();
			// The key pair generator is seeded from a fresh SecureRandom on each call.
			rsaKeyPairGenerator.Init(new KeyGenerationParameters(new SecureRandom(), KeyStrength));
			AsymmetricCipherKeyPair keyPair = rsaKeyPairGenerator.GenerateKeyPair();
			return new Tuple<RsaKeyParameters, RsaKeyParameters>((RsaKeyParameters)keyPair.Private, (RsaKeyParameters)keyPair.Public);
		}
	}
}
