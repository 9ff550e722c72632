/*
 * Extension that turns a CustomerContact into the AccountDetails request object that
 * MyAccountService.CreateMyAccount sends to the account-creation service.
 */
using System.Security;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.MyAccount.MyAccountServiceProxy;

namespace Torritix.Services.SupportAssist.MyAccount
{
    public static class MyAccountConversions
    {
        /// <summary>
        /// Null in gives null out. The email serves as both user name and contact email,
        /// UserSecretCode becomes Password, and the country code and hint are fixed to "us" and
        /// empty.
        /// </summary>
        public static AccountDetails ToAccountDetails(this CustomerContact customerContact)
        {
            if (customerContact == null)
            {
                return null;
            }
            return new AccountDetails
            {
                Password = customerContact.UserSecretCode,
                UserName = customerContact.Email,
                Contact = new PrimaryContact
                {
                    FirstName = customerContact.FirstName,
                    LastName = customerContact.LastName,
                    EmailID = customerContact.Email
                },
                CountryCode = "us",
                PasswordHint = string.Empty
            };
        }
    }
}
