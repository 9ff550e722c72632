using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Newtonsoft.Json;

namespace App.Markers
{
    /// <summary>
    /// Pairs a list of application names with the result members from CheckResultBase and formats
    /// them on one line.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class ApplicationListResult : CheckResultBase
    {
        private List<string> _applicationsList;

        public ApplicationListResult() { }

        public List<string> ApplicationsList
        { 
            get { return _applicationsList; }
            set { _applicationsList = value; }
        }

        /// <summary>
        /// Fields always print in this order: list, Success, Details, FailureCode. Each is followed
        /// by ", " except the last.
        /// </summary>
        public override string ToString() {
            StringBuilder sb = new StringBuilder();

            // A null list and an empty list both yield an empty string here, so the two cannot be
            // told apart in the output.
            string listString = ApplicationsList != null ? string.Join(",", ApplicationsList) : string.Empty;

            sb.Append("ApplicationsList: " + (listString ?? "null") + ", ");
            sb.Append(string.Format("Success: {0}, ", Success)); 
            sb.Append("Details: " + Details + ", ");
            sb.Append(string.Format("FailureCode: {0}", FailureCode));

            return sb.ToString();
        }
    }
}
