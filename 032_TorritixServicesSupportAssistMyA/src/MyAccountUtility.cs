/*
 * Maps a ClaimsResponse into a CustomerContact by matching the last path segment of each claim
 * type to a name, email or id field.
 */
using System;
using System.Collections.Generic;
using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.MyAccount
{
    public sealed class MyAccountUtility
    {
        private const string FirstName = "firstname";
        private const string LastName = "lastname";
        private const string Email = "username";
        private const string Id = "id";

        /// <summary>
        /// Throws ArgumentNullException for a null response and returns null when IsSuccess is
        /// false. Names are tested with Contains in the order firstname, lastname, username, id, so
        /// a later claim overwrites an earlier one of the same kind. For example, a claim type
        /// ending in /firstname sets FirstName.
        /// </summary>
        public static CustomerContact GetMyAccountDetails(ClaimsResponse claimsResponse)
        {
            if (claimsResponse == null)
            {
                throw new ArgumentNullException("claimsResponse");
            }

            if (claimsResponse.IsSuccess)
            {
                string id = string.Empty;
                string email = string.Empty;
                string firstName = string.Empty;
                string lastName = string.Empty;
                // Priority order for the id: the first of these names found among the claims wins.
                // Example: claims us-id=5 and la-id=7 give id 5; with none of them present, Id
                // stays empty.
                List<string> listIdClaims = new List<string> { Id, "us-id", "la-id", "emea-id", "apj-id" };
                Dictionary<string, string> idClaims = new Dictionary<string, string>();

                foreach (MyAccountClaim claim in claimsResponse.Claims)
                {
                    string[] items = claim.ClaimType.Split('/');
                    string claimName = items[items.Length - 1];

                    if (!string.IsNullOrEmpty(claimName))
                    {
                        if (claimName.Contains(FirstName))
                        {
                            firstName = claim.ClaimValue;
                        }
                        else if (claimName.Contains(LastName))
                        {
                            lastName = claim.ClaimValue;
                        }
                        else if (claimName.Contains(Email))
                        {
                            email = claim.ClaimValue;
                        }
                        else if (claimName.Contains(Id))
                        {
                            // For a repeated id claim name, only the first value is kept.
                            if (!idClaims.ContainsKey(claimName))
                                idClaims.Add(claimName, claim.ClaimValue);
                        }
                    }
                }

                foreach(string idName in listIdClaims )
                {
                    if( idClaims.ContainsKey(idName))
                    {
                        id = idClaims[idName];
                        break;
                    }
                }

                return new CustomerContact { Id = id, Email = email, FirstName = firstName, LastName = lastName };
            }
            return null;
        }
    }
}
