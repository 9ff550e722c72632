using System;
using System.Collections.Generic;
using System.Diagnostics;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Unity;

namespace Torritix.Services.SupportAssist.PhoneHomeServer
{
    /// <summary>
    /// The phone-home client the agent's container (011) registers with the SecureBasic binding and the four
    /// phone-home addresses. The vendor's phone-home contract is not part of this code base; the requests the agent makes
    /// are defined here, as JSON through 006's rest client at the PhoneHomeServerRest address, each with its 006 access key
    /// (header "apikey") and the device's stored details:
    /// POST {PhoneHomeServerRest}DeRegister, body {ServiceTag, InstallID, ProfileId, RegistrationId}, answer ServiceResponse;
    /// GET {PhoneHomeServerRest}Warranty/{ServiceTag}, answer the device's warranties [{Status, ExpiryDate, DisplayName}].
    /// The members that nothing calls end in NotSupportedException (their callers' error handling takes over).
    /// </summary>
    public class PhoneHomeServer : IPhoneHomeServer
    {
        public PhoneHomeServer(IBindingProvider bindingProvider, IWebServiceChannelFactory channelFactory, string phoneHomeServer, string phoneHomeServerAssetRest, string phoneHomeServerRest, string phoneHomeServerSiteConfiguration)
        {
            BindingProvider = bindingProvider;
            ChannelFactory = channelFactory;
            Url = phoneHomeServer;
            RestUrl = phoneHomeServerRest;
        }

        [Dependency]
        public IRestClient RestClient { get; set; }

        [Dependency]
        public IETorritixApiKeyProvider ETorritixApiKeyProvider { get; set; }

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        protected string RestUrl { get; private set; }

        private static Dictionary<string, string> ApiKey(string key) => new Dictionary<string, string> { { "apikey", key } };

        protected IBindingProvider BindingProvider { get; private set; }

        protected IWebServiceChannelFactory ChannelFactory { get; private set; }

        protected string Url { get; private set; }

        private static NotSupportedException NoContract()
        {
            return new NotSupportedException("The phone-home service contract is not part of this code base.");
        }

        public bool IsRegistered() => throw NoContract();

        public string Register(CustomerContact customer, CustomerContact secondaryContact, string accessToken, bool isOneToOne, DeviceDetails deviceDetails, bool isTechDirectUser, string providerType = "", string deviceGroupName = "") => throw NoContract();

        public bool DeRegister(string myAccountProfileId, string phoneHomeServerRegistrationId, DeviceDetails deviceDetails)
        {
            var request = new { deviceDetails.ServiceTag, deviceDetails.InstallID, ProfileId = myAccountProfileId, RegistrationId = phoneHomeServerRegistrationId };
            ServiceResponse response = RestClient.PerformAction<object, ServiceResponse>(HttpRestVerb.POST, RestUrl + "DeRegister", ApiKey(ETorritixApiKeyProvider.GetPhoneHomeETorritixApiKey()), request);
            return response != null && response.IsSuccess;
        }

        public TorritixConnectDetails GetTorritixConnectPasscode(string registrionId, DeviceDetails deviceDetails, string accessToken) => throw NoContract();

        public IEnumerable<CaseDetails> CreateCase(CustomerContact primaryContact, CustomerContact secondaryContact, IEnumerable<Alert> alerts, bool isTechDirectUser, bool isOneToOne, string registrationId, DeviceDetails deviceDetails, string accessToken, string fusId, bool isAnonymousUpload) => throw NoContract();

        public IEnumerable<CaseDetails> CaseQuery(string registrionId, DeviceDetails deviceDetails) => throw NoContract();

        public List<CustomerContact> GetContacts(string accessToken, DeviceDetails deviceDetails) => throw NoContract();

        public string UpdateContacts(CustomerContact primaryContact, CustomerContact secondaryContact, string prevCompany, string prevEmail, string prevPhoneNumber, string accessToken, DeviceDetails deviceDetails, string registrationId, string profileID, string providerType = "") => throw NoContract();

        /// <summary>
        /// The stored device's warranties (the caller keeps the date of the check).
        /// </summary>
        public List<Warranty> WarrantyCheck(bool withTimeStamp = true)
        {
            return RestClient.GetResponse<List<Warranty>>(RestUrl + "Warranty/" + Uri.EscapeDataString(DataAccess.GetDeviceDetails().ServiceTag), ApiKey(ETorritixApiKeyProvider.GetWarrantyETorritixApiKey()));
        }

        public IEnumerable<Alert> GetRecommendation(IEnumerable<Alert> alerts, string batchId, string accessToken, string registrationId, DeviceDetails deviceDetails, string fusId, bool isAnonymousUpload, out ResponseDetails response) => throw NoContract();

        public void WriteInfoToEventLog(string source, string description, EventLogEntryType level, int eventId, short category, byte[] data) => throw NoContract();

        public bool TestService(CustomerContact primaryContact, CustomerContact secondaryContact, string registrationId, string accessToken, bool isOneToOne, DeviceDetails deviceDetails, bool isTechDirectUser, string providerType = "") => throw NoContract();

        public SiteConfigurationsInfo GetsiteConfigurations(string serviceTag, string accessToken) => throw NoContract();

        public bool IsJsonInputValidatedSuccess(string input) => throw NoContract();
    }

    /// <summary>
    /// REST phone-home client (same registration arguments as PhoneHomeServer); its routes are not part of this
    /// code base, so every call ends in NotSupportedException.
    /// </summary>
    public class PhoneHomeServerRest : IPhoneHomeServerRest
    {
        public PhoneHomeServerRest(IBindingProvider bindingProvider, IWebServiceChannelFactory channelFactory, string phoneHomeServer, string phoneHomeServerAssetRest, string phoneHomeServerRest, string phoneHomeServerSiteConfiguration)
        {
            Url = phoneHomeServerRest;
        }

        protected string Url { get; private set; }

        private static NotSupportedException NoContract()
        {
            return new NotSupportedException("The phone-home REST routes are not part of this code base.");
        }

        public string Register(CustomerContact customer, CustomerContact secondaryContact, string accessToken, bool isOneToOne, DeviceDetails deviceDetails, bool isTechDirectUser, string providerType = "") => throw NoContract();

        public bool DeRegister(string accessToken, string phoneHomeServerRegistrationId, DeviceDetails deviceDetails) => throw NoContract();

        public IEnumerable<CaseDetails> CreateCase(CustomerContact primaryContact, CustomerContact secondaryContact, IEnumerable<Alert> alerts, bool isTechDirectUser, bool isOneToOne, string registrationId, DeviceDetails deviceDetails, string accessToken, string fusId, bool isAnonymousUpload) => throw NoContract();

        public List<CustomerContact> GetContacts(string accessToken, DeviceDetails deviceDetails) => throw NoContract();

        public bool UpdateContacts(CustomerContact primaryContact, CustomerContact secondaryContact, string prevCompany, string prevEmail, string prevPhoneNumber, string accessToken, DeviceDetails deviceDetails, string registrationId, string profileID, string providerType = "") => throw NoContract();

        public IEnumerable<Alert> GetRecommendation(IEnumerable<Alert> alerts, string batchId, string accessToken, string registrationId, DeviceDetails deviceDetails, string fusId, bool isAnonymousUpload, out ResponseDetails response) => throw NoContract();

        public List<AssetDetails> GetAssetDeviceDetails(string serviceTag) => throw NoContract();
    }

    /// <summary>
    /// The ProManage service keys of the configured environment, from the server access entries loaded at start
    /// (SIT, UAT, PROD; any other environment takes the DIT entries). Where PROD stores several keys, one is drawn
    /// at random per call; where an environment has no entry for a key, the key is empty.
    /// </summary>
    public class PhoneHomeServerKeyProvider : IPhoneHomeServerKeyProvider
    {
        private readonly IAppSettings _appSettings;

        public PhoneHomeServerKeyProvider(IAppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        private static TorritixServerAccessProvider Keys => TorritixServerAccessProvider.Instance;

        private string Pick(Func<string> dit, Func<string> sit, Func<string> uat, Func<string> prod)
        {
            switch (_appSettings.EnvironmentType)
            {
                case EEnvironmentType.Sit:
                    return sit();
                case EEnvironmentType.Uat:
                    return uat();
                case EEnvironmentType.Prod:
                    return prod();
                default:
                    return dit();
            }
        }

        private static string AnyOf(string[] keys) => keys == null || keys.Length == 0 ? string.Empty : keys[new Random().Next(0, keys.Length)];

        public string GetProManageClientServicesSACKey() => Pick(() => Keys.DITProManageClientServicesSACKey, () => Keys.SITProManageClientServicesSACKey, () => Keys.UATProManageClientServicesSACKey, () => Keys.PRODProManageClientServicesSACKey);

        public string GetProManageClientServicesEApiKey() => Pick(() => Keys.DITProManageClientServicesEApiKey, () => Keys.SITProManageClientServicesEApiKey, () => Keys.UATProManageClientServicesEApiKey, () => AnyOf(Keys.PRODProManagePHServicesEApiKey));

        public string GetProManageWarrantyServicesSACKey() => Pick(() => Keys.DITProManageWarrantyServicesSACKey, () => Keys.SITProManageWarrantyServicesSACKey, () => Keys.UATProManageWarrantyServicesSACKey, () => Keys.PRODProManageWarrantyServicesSACKey);

        public string GetProManageWarrantyServicesEApiKey() => Pick(() => Keys.DITProManageWarrantyServicesEApiKey, () => Keys.SITProManageWarrantyServicesEApiKey, () => Keys.UATProManageWarrantyServicesEApiKey, () => AnyOf(Keys.PRODProManagePHServicesEApiKey));

        public string GetProManageRecommendationServicesSACKey() => Pick(() => Keys.DITProManageRecommendationServicesSACKey, () => Keys.SITProManageRecommendationServicesSACKey, () => Keys.UATProManageRecommendationServicesSACKey, () => Keys.PRODProManageRecommendationServicesSACKey);

        public string GetProManageRecommendationServicesEApiKey() => Pick(() => Keys.DITProManageRecommendationServicesEApiKey, () => Keys.SITProManageRecommendationServicesEApiKey, () => Keys.UATProManageRecommendationServicesEApiKey, () => AnyOf(Keys.PRODProManagePHServicesEApiKey));

        public string GetProManageCaseServicesSACKey() => Pick(() => Keys.DITProManageCaseServicesSACKey, () => Keys.SITProManageCaseServicesSACKey, () => Keys.UATProManageCaseServicesSACKey, () => Keys.PRODProManageCaseServicesSACKey);

        public string GetProManageCaseServicesEApiKey() => Pick(() => Keys.DITProManageCaseServicesEApiKey, () => Keys.SITProManageCaseServicesEApiKey, () => Keys.UATProManageCaseServicesEApiKey, () => AnyOf(Keys.PRODProManagePHServicesEApiKey));

        public string GetProManageHBServicesEApiKey() => Pick(() => string.Empty, () => string.Empty, () => string.Empty, () => AnyOf(Keys.PRODProManageHBServicesEApiKey));
    }
}
