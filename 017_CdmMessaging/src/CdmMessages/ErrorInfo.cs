/*
 * Holds one error as a description, a numeric code and a recovery flag, all freely settable, and
 * formats them on one line in ToString; ViewModelEventArgs carries an instance as its
 * ErrorDetails.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace CdmMessages
{
    [ExcludeFromCodeCoverage]
    public sealed class ErrorInfo
    {
        private string m_description;

        private int m_errorNumber;

        private bool m_recovery;

        public ErrorInfo()
        {
            
        }

        public string Description
        {
            get {return this.m_description;}
            set { this.m_description = value; }
        }

        public int ErrorNumber
        {
            get {return this.m_errorNumber;}
            set {this.m_errorNumber = value;}
        }

        public bool Recovery
        {
            get { return this.m_recovery; }
            set { this.m_recovery = value; }
        }

        public override string ToString()
        {
            var buf = new StringBuilder();

            // A null Description appends nothing, so the output then begins "Description: , "; the
            // line ends with a space rather than a comma after Recovery.
            buf.Append("Description: ").Append(this.Description).Append(", ");
            buf.Append(string.Format("ErrorNumber: {0}, ", this.ErrorNumber));
            buf.Append(string.Format("Recovery: {0} ", this.Recovery));

            return buf.ToString();
        } 
    }
}
