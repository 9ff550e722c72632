/*
 * Holds a list of application names plus the Success, Details and FailureCode members inherited
 * from CheckResultBase, and renders them all as one comma-separated line of text.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace App.Markers
{
    [ExcludeFromCodeCoverage]
    public sealed class AntivirusResult : CheckResultBase
    {
        private List<string> _antivirusApplications;

        public AntivirusResult()
        {
        }

        public List<string> AntivirusApplications
        {
            get { return _antivirusApplications; }
            set { _antivirusApplications = value; }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // A null list prints as empty text, the same as an empty list. A list of "A" and "B"
            // prints as "A,B".
            string listString = AntivirusApplications != null ? string.Join(",", AntivirusApplications) : string.Empty;

            sb.Append("ApplicationsList: " + (listString ?? "null") + ", ");
            sb.Append(string.Format("Success: {0}, ", Success));
            sb.Append("Details: " + Details + ", ");
            sb.Append(string.Format("FailureCode: {0}", FailureCode));

            return sb.ToString();
        }
    }
}
