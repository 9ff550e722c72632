using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BusinessIntelligenceTransfer.Statistics
{
    /// <summary>
    /// AES-256-CBC keyed by the device serial number (key = SHA-256 of it, IV = its MD5), text in
    /// base64. Desktop apps seal each stored event's Hash with it; Decrypt returns "" for anything
    /// that does not decrypt.
    /// </summary>
    public class AesDesktopEncryptDecrypt
    {
        private readonly byte[] _key;
        private readonly byte[] _iv;

        public AesDesktopEncryptDecrypt(string sn)
        {
            byte[] snBytes = Encoding.UTF8.GetBytes(sn ?? string.Empty);
            using (SHA256 sha = SHA256.Create())
            using (MD5 md5 = MD5.Create())
            {
                _key = sha.ComputeHash(snBytes);
                _iv = md5.ComputeHash(snBytes);
            }
        }

        public string Encrypt(string plainText)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(_key, _iv))
            {
                byte[] data = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public string Decrypt(string cipherText)
        {
            try
            {
                using (Aes aes = Aes.Create())
                using (ICryptoTransform decryptor = aes.CreateDecryptor(_key, _iv))
                {
                    byte[] data = Convert.FromBase64String(cipherText);
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
