using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Shared;
using Xunit;

namespace IxviDex.Tests
{
    public class CryptoTests
    {
        private static byte[] Hex(string hex)
        {
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        [Fact]
        public void SettingsFileIsEncryptedDecryptedAndAuthenticated()
        {
            Loggers.Ensure();
            var encryptor = new SettingsEncryptor();
            string file = Path.Combine(Loggers.Directory, "settings.json");
            Directory.CreateDirectory(Loggers.Directory);
            // AES-CTR known answer (NIST SP 800-38A, F.5.1, first block).
            byte[] key = Hex("2b7e151628aed2a6abf7158809cf4f3c");
            byte[] iv = Hex("f0f1f2f3f4f5f6f7f8f9fafbfcfdfeff");
            File.WriteAllBytes(file, Hex("6bc1bee22e409f96e93d7e117393172a"));

            encryptor.EncryptSettingsJson(key, iv, file);
            Assert.Equal(Hex("874d6191b620e3261bef6864990db6ce"), File.ReadAllBytes(file));

            byte[] plain = encryptor.DecryptFileOrRethrow(key, iv, file, true);
            Assert.Equal(Hex("6bc1bee22e409f96e93d7e117393172a"), plain);
            Assert.Equal(plain, File.ReadAllBytes(file));

            // HMAC-SHA256 known answer (RFC 4231, test case 2).
            Assert.Equal(
                Hex("5bdcc146bf60754e6a042426089575c75a003f089d2739839dec58b964ec3843"),
                encryptor.CalculateHmac(Encoding.ASCII.GetBytes("Jefe"), Encoding.ASCII.GetBytes("what do ya want for nothing?")));
        }

        [Fact]
        public void EmptyKeyOrDataIsRefused()
        {
            Loggers.Ensure();
            var encryptor = new SettingsEncryptor();
            Assert.Throws<ArgumentNullException>(() => encryptor.CalculateHmac(new byte[0], new byte[] { 1 }));
            Assert.Throws<ArgumentNullException>(() => encryptor.CalculateHmac(new byte[] { 1 }, null));
            Assert.Throws<ArgumentNullException>(() => encryptor.EncryptSettingsJson(new byte[16], new byte[0], "unused"));
        }

        [Fact]
        public void CertificateFilesAreWrittenAndLoadable()
        {
            string directory = Path.Combine(Loggers.Directory, "certs");
            new SelfSignedCertificateGenerator("127.0.0.1", "oldpc").ExportCertificateFiles(directory, "transfer", "CN=CdmIssuer", "CN=oldpc", "secret");

            var pfx = new X509Certificate2(Path.Combine(directory, "transfer.pfx"), "secret", X509KeyStorageFlags.Exportable);
            Assert.True(pfx.HasPrivateKey);
            Assert.Equal("CN=oldpc", pfx.Subject);
            Assert.Equal("CN=CdmIssuer", pfx.Issuer);
            Assert.True(pfx.NotAfter > DateTime.Now);

            string pem = File.ReadAllText(Path.Combine(directory, "transfer.cer"));
            var cer = new X509Certificate2(Convert.FromBase64String(string.Concat(pem.Split('\n').Where(l => !l.StartsWith("-----")))));
            Assert.Equal(pfx.Thumbprint, cer.Thumbprint);
            Assert.Contains("PRIVATE KEY-----", File.ReadAllText(Path.Combine(directory, "transfer.key")));
        }
    }
}
