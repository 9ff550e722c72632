/*
 * Describes a signed-in user: an admin flag, a profile name, an account picture and a home
 * location. It also carries free-form details and an integer failure code. It has no base class,
 * so it declares Details and FailureCode itself rather than inheriting them from CheckResultBase.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Newtonsoft.Json;

namespace App.Markers
{
    [ExcludeFromCodeCoverage]
    public sealed class LoggedInUser
    {
        /// <summary>
        /// Admin defaults to false and FailureCode to 0 until something sets them.
        /// </summary>
        private bool _isAdmin;
        private string _details;
        
        private int _failureCode;
        private string _name;
        private string _accountPicture;
        private string _userHomeLocation;
        
        public LoggedInUser() { }
      
        public bool Admin
        {
            get { return _isAdmin; }
            set { _isAdmin = value; }
        }

        public string Details
        {
            get { return _details; }
            set { _details = value; }
        }

        public int FailureCode
        {
            get { return _failureCode; }
            set { _failureCode = value; }
        }
      
        /// <summary>
        /// ProfileName reads and writes the _name field.
        /// </summary>
        public string ProfileName
        {
            get { return _name; }
            set { _name = value; }
        }

        public string AccountPicture
        {
            get { return _accountPicture; }
            set { _accountPicture = value; }
        }

        public string UserHomeLocation
        {
            get { return _userHomeLocation; }
            set { _userHomeLocation = value; }
        }

        /// <summary>
        /// Only Admin, Details, FailureCode and AccountPicture are printed. ProfileName and
        /// UserHomeLocation never appear in this text.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(string.Format("Admin: {0}, ", Admin));
            sb.Append("Details: " + Details + ", ");
            sb.Append(string.Format("FailureCode: {0}, ", FailureCode));
            // The <! and !> markers show where the picture value starts and ends. A null picture
            // concatenates as empty text, giving "<!!>".
            sb.Append("AccountPicture: <!" + AccountPicture + "!>, ");

            return sb.ToString();
        }
    }
}
