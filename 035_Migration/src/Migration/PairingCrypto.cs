// Crypto helpers of the pairing and certificate pieces that no file declares.
namespace Migration
{
    using System;
    using System.Security.Cryptography;
    using System.Text;
    using Org.BouncyCastle.Crypto.Digests;
    using Org.BouncyCastle.Crypto.Generators;
    using Org.BouncyCastle.Crypto.Parameters;

    /// <summary>Cryptographically strong random values (IVs, pairing codes).</summary>
    public sealed class IvGenerator : IDisposable
    {
        private readonly RandomNumberGenerator random = RandomNumberGenerator.Create();

        public byte[] GenerateRandomIV(int length)
        {
            var iv = new byte[length];
            random.GetBytes(iv);
            return iv;
        }

        /// <summary>A uniformly drawn value below <paramref name="maximum"/>.</summary>
        public uint NextUnsignedInt(uint maximum)
        {
            var bytes = new byte[4];
            uint limit = uint.MaxValue - (uint.MaxValue % maximum);
            uint value;
            do
            {
                random.GetBytes(bytes);
                value = BitConverter.ToUInt32(bytes, 0);
            }
            while (value >= limit);
            return value % maximum;
        }

        /// <summary>A uniformly drawn number of at most <paramref name="digits"/> decimal digits (pairing codes).</summary>
        public uint NextUnsignedInt(int digits)
        {
            return NextUnsignedInt((uint)Math.Pow(10, digits));
        }

        public void Dispose()
        {
            random.Dispose();
        }
    }

    public static class RandomPasswordGenerator
    {
        public static string Generate(int length, string alphabet)
        {
            using (var generator = new IvGenerator())
            {
                var builder = new StringBuilder(length);
                for (int i = 0; i < length; i++)
                {
                    builder.Append(alphabet[(int)generator.NextUnsignedInt((uint)alphabet.Length)]);
                }

                return builder.ToString();
            }
        }
    }

    /// <summary>Key derivation from the pairing secret.</summary>
    public abstract class HashDigest
    {
        public abstract byte[] DeriveKeyFromSecret(byte[] secret, byte[] salt, int length);
    }

    /// <summary>HKDF-SHA256 (BouncyCastle).</summary>
    public sealed class DefaultHashDigest : HashDigest
    {
        public override byte[] DeriveKeyFromSecret(byte[] secret, byte[] salt, int length)
        {
            var generator = new HkdfBytesGenerator(new Sha256Digest());
            generator.Init(new HkdfParameters(secret, salt, null));
            var key = new byte[length];
            generator.GenerateBytes(key, 0, length);
            return key;
        }
    }

    /// <summary>Symmetric encryption of the pairing messages.</summary>
    public abstract class MacProvider
    {
        public abstract byte[] EncryptPacket(byte[] data, byte[] key, byte[] iv);

        public abstract byte[] DecryptPacket(byte[] data, byte[] key, byte[] iv);
    }

    /// <summary>AES-256-CBC with PKCS7 padding.</summary>
    public sealed class DefaultMacProvider : MacProvider
    {
        public override byte[] EncryptPacket(byte[] data, byte[] key, byte[] iv)
        {
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(key, iv))
            {
                return encryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }

        public override byte[] DecryptPacket(byte[] data, byte[] key, byte[] iv)
        {
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(key, iv))
            {
                return decryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }
    }
}

namespace Migration
{
    using System;
    using System.Security.Cryptography;

    /// <summary>Message authentication of the encrypted pairing messages.</summary>
    public interface IMessageAuthenticator
    {
        byte[] ComputeHash(byte[] key, byte[] data);
    }

    public sealed class HmacSha256 : IMessageAuthenticator
    {
        public byte[] ComputeHash(byte[] key, byte[] data)
        {
            using (var hmac = new HMACSHA256(key))
            {
                return hmac.ComputeHash(data);
            }
        }
    }

    /// <summary>An encrypted pairing message failed its HMAC check.</summary>
    [Serializable]
    public class PacketAuthenticationException : Exception
    {
        public PacketAuthenticationException(string message)
            : base(message)
        {
        }
    }
}
