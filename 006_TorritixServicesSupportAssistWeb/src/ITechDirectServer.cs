using System.Collections.Generic;
using DomainModel = Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// Defines methods to access TechDirectAPI server.
    /// </summary>
    public interface ITechDirectServer
    {
        /// <summary>
        /// Checks whether current user has 1 to m service.
        /// </summary>
        /// <param name="accessToken">Access token to validate the user.</param>
        /// <returns>True, if current the user has 1 to m; else False</returns>
        bool IsTechDirectUser(string accessToken);

        /// <summary>
        /// Validates the shipping address.
        /// </summary>
        /// <param name="shippingAddress">Shipping address</param>
        /// <param name="accessToken">Access Token</param>
        /// <returns>Validated shipping address.</returns>
        DomainModel.Address ValidateAddress(DomainModel.Address shippingAddress, string accessToken);

        /// <summary>
        /// Gets the collection of state information.
        /// </summary>
        /// <param name="countryCode">Country code</param>
        /// <param name="accessToken">Access Token</param>
        /// <returns>Collection of state information.</returns>
        IEnumerable<DomainModel.State> GetStates(string countryCode, string accessToken);

        /// <summary>
        /// Gets the country information
        /// </summary>
        /// <param name="countryCode">Country code</param>
        /// <param name="accessToken">Access Token</param>
        /// <returns>Country information.</returns>
        DomainModel.Country GetCountryInfo(string countryCode, string accessToken);

        /// <summary>
        /// Fetches the case details for the requested service tag and ownerID from TD
        /// </summary>
        /// <param name="accessToken">access token</param>
        /// <param name="deviceDetails">Device information</param>
        /// <returns>Case Details</returns>
        IEnumerable<DomainModel.CaseDetails> CaseQuery(string accessToken, DomainModel.DeviceDetails deviceDetails);
    }
}
