/*
 * Declares the REST form of the phone-home operations: registering and deregistering a device,
 * creating cases from alerts, reading and updating contacts, fetching recommendations, and looking
 * up asset details by service tag.
 */
using System.Collections.Generic;
using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    public interface IPhoneHomeServerRest
    {
        string Register(CustomerContact customer, CustomerContact secondaryContact, string accessToken,
            bool isOneToOne, DeviceDetails deviceDetails, bool isTechDirectUser, string providerType = "");

        /// <summary>
        /// Unlike IPhoneHomeServer.DeRegister, the first argument is an access token, not a
        /// MyAccount profile ID.
        /// </summary>
        bool DeRegister(string accessToken, string phoneHomeServerRegistrationId, DeviceDetails deviceDetails);

        IEnumerable<CaseDetails> CreateCase(CustomerContact primaryContact, CustomerContact secondaryContact, IEnumerable<Alert> alerts, bool isTechDirectUser, bool isOneToOne, string registrationId, DeviceDetails deviceDetails, string accessToken, string fusId, bool isAnonymousUpload);

        List<CustomerContact> GetContacts(string accessToken, DeviceDetails deviceDetails);
        /// <summary>
        /// Returns a bool, where IPhoneHomeServer.UpdateContacts returns a status string.
        /// </summary>
        bool UpdateContacts(CustomerContact primaryContact, CustomerContact secondaryContact, string prevCompany, string prevEmail, string prevPhoneNumber, string accessToken, DeviceDetails deviceDetails, string registrationId, string profileID, string providerType = "");

        /// <summary>
        /// Recommended alerts are the return value, and the response details come back through the
        /// out parameter.
        /// </summary>
        IEnumerable<Alert> GetRecommendation(IEnumerable<Alert> alerts, string batchId, string accessToken, string registrationId, DeviceDetails deviceDetails, string fusId, bool isAnonymousUpload, out ResponseDetails response);
        List<AssetDetails> GetAssetDeviceDetails(string serviceTag);
    }
}
