using System;
using System.Linq;
using System.Text;

namespace BusinessIntelligenceTransfer.Statistics
{
    /// <summary>
    /// A string led by a two-digit hex checksum: the sum of the UTF-8 bytes of the rest, modulo 256.
    /// </summary>
    public class SimpleCheckSum
    {
        public bool ValidateCheckSumString(string checkSumString, out string realString)
        {
            realString = string.Empty;
            if (string.IsNullOrEmpty(checkSumString) || checkSumString.Length <= 2)
            {
                return false;
            }

            string body = checkSumString.Substring(2);
            int sum = Encoding.UTF8.GetBytes(body).Sum(b => (int)b) % 256;
            if (!string.Equals(sum.ToString("X2"), checkSumString.Substring(0, 2), StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            realString = body;
            return true;
        }
    }
}
