using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace App.Markers
{
    /// <summary>
    /// Outcome of one pre-check (battery, OS, locale); the antivirus and application results add
    /// their lists to it.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CheckResultBase
    {
        public bool Success { get; set; }

        public string Details { get; set; }

        public int FailureCode { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(string.Format("Success: {0}, ", Success));
            sb.Append("Details: " + Details + ", ");
            sb.Append(string.Format("FailureCode: {0}", FailureCode));
            return sb.ToString();
        }
    }
}
