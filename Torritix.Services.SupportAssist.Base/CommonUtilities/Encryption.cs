using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.CommonUtilities
{
    /// <summary>
    /// Supplies the secret key used to encrypt and decrypt stored values.
    /// </summary>
    public interface IKeyProvider
    {
        byte[] GetKey();
    }

    /// <summary>
    /// Symmetric encryption of strings with a key from an IKeyProvider.
    /// </summary>
    public interface IEncryptionDecryption
    {
        /// <summary>
        /// Encrypts plain text; the result is Base64 of IV + cipher text. A given iv (16 bytes) is used in place of a random one;
        /// entropy is mixed into the key.
        /// </summary>
        string EncryptString(string plainText, IKeyProvider keyProvider, byte[] entropy = null, byte[] iv = null);

        string DecryptString(string encryptedText, IKeyProvider keyProvider, byte[] entropy = null);
    }

    /// <summary>
    /// AES-256-CBC with the provider's key (hashed with the optional entropy).
    /// </summary>
    public class EncryptionDecryption : IEncryptionDecryption
    {
        public string EncryptString(string plainText, IKeyProvider keyProvider, byte[] entropy = null, byte[] iv = null)
        {
            if (plainText == null) throw new ArgumentNullException(nameof(plainText));
            using (Aes aes = CreateAes(keyProvider, entropy))
            {
                if (iv != null) aes.IV = iv; else aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(plainText);
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    byte[] result = new byte[aes.IV.Length + cipher.Length];
                    Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
                    Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        public string DecryptString(string encryptedText, IKeyProvider keyProvider, byte[] entropy = null)
        {
            if (encryptedText == null) throw new ArgumentNullException(nameof(encryptedText));
            byte[] data = Convert.FromBase64String(encryptedText);
            using (Aes aes = CreateAes(keyProvider, entropy))
            {
                byte[] iv = new byte[16];
                Buffer.BlockCopy(data, 0, iv, 0, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static Aes CreateAes(IKeyProvider keyProvider, byte[] entropy)
        {
            if (keyProvider == null) throw new ArgumentNullException(nameof(keyProvider));
            byte[] key = keyProvider.GetKey();
            if (entropy != null && entropy.Length > 0)
            {
                byte[] mixed = new byte[key.Length + entropy.Length];
                Buffer.BlockCopy(key, 0, mixed, 0, key.Length);
                Buffer.BlockCopy(entropy, 0, mixed, key.Length, entropy.Length);
                key = mixed;
            }
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(key);
            }
            return aes;
        }
    }

    /// <summary>
    /// A random 256-bit key made once per machine and kept, protected by the system (DPAPI), in a registry value
    /// under HKLM\SOFTWARE\Torritix\&lt;edition&gt;\Profile.
    /// </summary>
    public abstract class RegistryKeyProvider : IKeyProvider
    {
        private static readonly object Sync = new object();
        private readonly string _valueName;
        private byte[] _key;

        protected RegistryKeyProvider(string valueName)
        {
            _valueName = valueName;
        }

        /// <summary>
        /// Registry key that holds the protected value.
        /// </summary>
        public string RegistryPath { get; set; } = BootstrapperUtility.EditionKey() + @"\Profile";

        public byte[] GetKey()
        {
            lock (Sync)
            {
                if (_key != null) return _key;
                using (RegistryKey key = BootstrapperUtility.GetBaseRegistryValue().CreateSubKey(RegistryPath))
                {
                    string stored = key.GetValue(_valueName) as string;
                    if (!string.IsNullOrEmpty(stored))
                    {
                        _key = ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.LocalMachine);
                    }
                    else
                    {
                        _key = new byte[32];
                        using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(_key);
                        key.SetValue(_valueName, Convert.ToBase64String(ProtectedData.Protect(_key, null, DataProtectionScope.LocalMachine)));
                    }
                }
                return _key;
            }
        }
    }

    /// <summary>
    /// Key of the agent's own stored values (registry value "key").
    /// </summary>
    public class SupportAssistKeyProvider : RegistryKeyProvider
    {
        public SupportAssistKeyProvider() : base("key")
        {
        }
    }

    /// <summary>
    /// Key of the deployment content (registry value "DeploymentKey").
    /// </summary>
    public class DeploymentKeyProvider : RegistryKeyProvider
    {
        public DeploymentKeyProvider() : base("DeploymentKey")
        {
        }
    }
}
