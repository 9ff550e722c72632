/*
 * JSON data contracts for the token service replies. MyAccountResponse holds the status fields
 * that every reply shares, RenewResponse adds the token pair, and ClaimsResponse adds the claim
 * list that MyAccountUtility reads. The DataMember names map the server's keys, so snake_case keys
 * such as is_success land on PascalCase properties; keys missing from a reply leave their defaults
 * of false or null.
 */
using System.Runtime.Serialization;

namespace Torritix.Services.SupportAssist.MyAccount
{
    [DataContract]
    public class MyAccountResponse
    {
        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "is_success")]
        public bool IsSuccess { get; set; }

        [DataMember(Name = "error_code")]
        public string ErrorCode { get; set; }

        /// <summary>
        /// IsAccessTokenValid reads this together with IsSuccess after a Validate call.
        /// </summary>
        [DataMember(Name = "TokenIsValid")]
        public bool TokenIsValid { get; set; }
    }

    [DataContract]
    public class RenewResponse : MyAccountResponse
    {
        [DataMember(Name = "access_token")]
        public string AccessToken { get; set; }

        [DataMember(Name = "refresh_token")]
        public string RefreshToken { get; set; }
    }

    [DataContract]
    public class ClaimsResponse : MyAccountResponse
    {
        [DataMember(Name = "Claims")]
        public MyAccountClaim[] Claims { get; set; }
    }

    [DataContract]
    public class MyAccountClaim
    {
        [DataMember(Name = "ClaimType")]
        public string ClaimType { get; set; }

        [DataMember(Name = "ClaimValue")]
        public string ClaimValue { get; set; }
    }
}
