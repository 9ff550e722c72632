using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Shared {
	/// <summary>
	/// Certificate Information
	/// </summary>
	[ExcludeFromCodeCoverage]
	public sealed class CertificateInfo {
		/// <summary>
		/// Defaults to false, so a new instance reports an unsigned file until IsSigned is set.
		/// </summary>
		private bool _isSigned;
		private string _issuerName;
		private string _subjectName;
		/// <summary>
		/// Both dates are kept as text, so no parsing or validity check happens here.
		/// </summary>
		private string _issuedOn;
		private string _issuedTill;
		private string _serialNumber;

		/// <summary>
		/// is Signed
		/// the file is signed.
		/// </summary>
		public bool IsSigned {
			get { return _isSigned; }
			set { _isSigned = value; }
  		}
		/// <summary>
		/// issuer name
		/// This contains distinguished name of the intiator/signer of certificate.
		/// </summary>
		public string IssuerName {
			get { return _issuerName; }
			set { _issuerName = value; }
		}
		/// <summary>
		/// subject name
		/// This contains distinguished name of certificate used to sign binary.
		/// In other words, using this you can get an idea of who signed binary.
		/// </summary>
		public string SubjectName {
			get { return _subjectName; }
			set { _subjectName = value; }
		}
		/// <summary>
		/// Issuer Date
		/// date from which certificate is valid.
		/// </summary>
		public string IssuedOn {
			get { return _issuedOn; }
			set { _issuedOn = value; }
		}
		/// <summary>
		/// Expiry date
		/// date till which certificate is valid.
		/// </summary>
		public string IssuedTill {
			get { return _issuedTill; }
			set { _issuedTill = value; }
		}
		/// <summary>
		/// Serial Number.
		/// </summary>
		public string SerialNumber {
			get { return _serialNumber; }
			set { _serialNumber = value; }
		}
		/// <summary>
		/// Null properties print as empty text, because string concatenation treats null as empty.
		/// </summary>
		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			// The bool is formatted as True or False.
			sb.Append(string.Format("IsSigned: {0}, ", IsSigned));
			sb.Append("IssuerName: " + IssuerName + ", ");
			sb.Append("SubjectName: " + SubjectName + ", ");
			sb.Append("IssuedOn: " + IssuedOn + ", ");
			// No separator follows IssuedTill, so the serial number label runs directly into the
			// expiry value.
			sb.Append("IssuedTill: " + IssuedTill);
			sb.Append("Serial Number: " + this.SerialNumber);
			return sb.ToString();
		}
	}
}
