using System;
using System.Security.Principal;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.DomainModel;
using Logger = Torritix.Services.SupportAssist.Logger;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// Defines all the methods of IMyAccount interface
    /// </summary>
    public interface IMyAccount
    {

        /// <summary>
        /// Retrieves the tokens from MyAccount.
        /// </summary>
        /// <param name="sessionHash">Request to get tokens</param>
        /// <returns>MyAccount Token</returns>
        MyAccountToken GetTokens(string sessionHash, bool isOldMyAccount);

        /// <summary>
        /// Validates the refresh token
        /// </summary>
        /// <param name="refreshToken">Refresh Token</param>
        /// <param name="accessToken">access Token</param>
        /// <param name="modifiedTime">Modified Time</param>
        /// <param name="deviceDetails">Device Details</param>
        /// <param name="isFromOtp">check whether otp is true or not</param>
        /// <returns>Is Refresh token valid</returns>
        bool IsRefreshTokenValid(string refreshToken, string accessToken, DateTime modifiedTime, DeviceDetails deviceDetails, bool isFromOtp);

        /// <summary>
        /// Renews the refresh token from old My Account server
        /// </summary>
        /// <param name="deviceDetails">Device Serviec Tag</param>
        /// <returns>Instance of my account token</returns>
        MyAccountToken RenewRefreshToken(DeviceDetails deviceDetails);

        /// <summary>
        /// Sets the Refresh token to store
        /// </summary>
        /// <param name="value">refreshToken</param>
        void SetRefreshToken(string value);

        /// <summary>
        /// Method to decide which method to be called to get the access token
        /// </summary>
        /// <param name="refreshToken">Refresh token</param>
        /// <param name="accessToken">Access token</param>
        /// <param name="modifiedTime">Last modified time</param>
        /// <param name="deviceDetails">Device details</param>
        /// <param name="isFromOtp">check whether otp is true or not</param>
        /// <param name="errorCode">Error code</param>
        /// <returns>Access token</returns>
        string GetAccessToken(string refreshToken, string accessToken, DateTime modifiedTime, DeviceDetails deviceDetails, bool isFromOtp, out string errorCode);

        /// <summary>
        /// Sets the refresh token to store
        /// </summary>
        /// <param name="value">Access token</param>
        void SetAccessToken(string value);

        /// <summary>
        /// Get customer details from my accounts
        /// </summary>
        /// <param name="accessToken">Access Token</param>
        /// <returns>Returns collection of customer contacts</returns>
        CustomerContact GetUserDetails(string accessToken);

        /// <summary>
        /// Gets the url from settings file
        /// </summary>
        string Url { get; }

        /// <summary>
        /// Gets the out url from setting file
        /// </summary>
        string OutUrl { get; }

        /// <summary>
        /// Logout the user session from the my account.
        /// </summary>
        /// <returns>flag to indicate whether the session is cleared</returns>
        bool Logout();

        /// <summary>
        /// Gets or sets the my account configurations settings
        /// </summary>
        IMyAccountSettings MyAccountSettings { get; set; }

        /// <summary>
        /// Retrieves the tokens from MyAccount.
        /// </summary>
        /// <param name="otp">one time password</param>
        /// <param name="serviceTag">service tag</param>
        /// <returns>MyAccount Token</returns>
        MyAccountToken GetTokensByOtp(string otp, string serviceTag);
    }
}
