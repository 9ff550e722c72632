/*
 * Turns text into an uppercase hex SHA-256 digest and turns hex text back into bytes. The last
 * digest is kept in a field, and Dispose only suppresses finalization.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BusinessIntelligenceTransfer.Statistics
{
    public class ShaComputeHash : IDisposable
    {
        private string _outHash = string.Empty;
        private SHA256 _sha256;
        /// <summary>
        /// Trims and UTF-8 encodes the input, then hashes it. Removing the dashes from
        /// BitConverter's "AB-CD" pairs leaves 64 hex characters. Null or empty input, or any
        /// exception, gives an empty string.
        /// </summary>
        public string ComputeHash(string hashSource)
        {
            if (String.IsNullOrEmpty(hashSource))
            {
                return String.Empty;
            }

            try
            {
                string inputStr = hashSource.Trim();
                byte[] inputBytes = Encoding.UTF8.GetBytes(inputStr);
                _sha256 = SHA256.Create();
                string outStr = BitConverter.ToString(_sha256.ComputeHash(inputBytes));
                _outHash = outStr.Replace("-", "");
            }
            catch (Exception)
            {
                _outHash = String.Empty;
            }
            return _outHash;
        }

        /// <summary>
        /// Reads two characters per byte, so "0AFF" gives {0x0A, 0xFF}. An odd length or a non-hex
        /// pair throws inside the loop and yields null.
        /// </summary>
        public byte[] HexStringToByteArray(string hexSource)
        {
            if (String.IsNullOrEmpty(hexSource))
            {
                return null;
            }

            byte[] bytes = new byte[hexSource.Length / 2];
            try
            {
                for (int i = 0; i < hexSource.Length; i += 2)
                {
                    bytes[i / 2] = Convert.ToByte(hexSource.Substring(i, 2), 16);
                }
            }

            catch (Exception)
            {
                return null;
            }

            return bytes;
        }
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
