using System;
using System.Collections.Generic;
using System.Diagnostics;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;

namespace Torritix.Services.SupportAssist.PhoneHomeServer
{
    /// <summary>
    /// The phone-home client the agent's container (011) registers with the SecureBasic binding and the four
    /// phone-home addresses. The phone-home service contract is not part of this code base, so every call ends in
    /// NotSupportedException (its callers' error handling takes over).
    /// </summary>
    public class PhoneHomeServer : IPhoneHomeServer
    {
        public PhoneHomeServer(IBindingProvider bindingProvider, IWebServiceChannelFactory channelFactory, string phoneHomeServer, string phoneHomeServerAssetRest, string phoneHomeServerRest, string phoneHomeServerSiteConfiguration)
        {
            BindingProvider = bindingProvider;
            ChannelFactory = channelFactory;
            Url = phoneHomeServer;
        }

        protected IBindingProvider BindingProvider { get; private set; }

        protected IWebServiceChannelFactory ChannelFactory { get; private set; }

        protected string Url { get; private set; }

        private static NotSupportedException NoContract()
        {
            return new NotSupportedException("The phone-home service contract is not part of this code base.");
        }

        public bool IsRegistered() => throw NoContract();

        public string Register(CustomerContact customer, CustomerContact secondaryContact, string accessToken, bool isOneToOne, DeviceDetails deviceDetails, bool isTechDirectUser, string providerType = "", string deviceGroupName = "") => throw NoContract();

        public bool DeRegister(string myAccountProfileId, string phoneHomeServerRegistrationId, DeviceDetails deviceDetails) => throw NoContract();

        public TorritixConnectDetails GetTorritixConnectPasscode(string registrionId, DeviceDetails deviceDetails, string accessToken) => throw NoContract();

        public IEnumerable<CaseDetails> CreateCase(CustomerContact primaryContact, CustomerContact secondaryContact, IEnumerable<Alert> alerts, bool isTechDirectUser, bool isOneToOne, string registrationId, DeviceDetails deviceDetails, string accessToken, string fusId, bool isAnonymousUpload) => throw NoContract();

        public IEnumerable<CaseDetails> CaseQuery(string registrionId, DeviceDetails deviceDetails) => throw NoContract();

        public List<CustomerContact> GetContacts(string accessToken, DeviceDetails deviceDetails) => throw NoContract();

        public string UpdateContacts(CustomerContact primaryContact, CustomerContact secondaryContact, string prevCompany, string prevEmail, string prevPhoneNumber, string accessToken, DeviceDetails deviceDetails, string registrationId, string profileID, string providerType = "") => throw NoContract();

        public List<Warranty> WarrantyCheck(bool withTimeStamp = true) => throw NoContract();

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
    /// The ProManage service keys are registry-stored generated keys that nothing in this code base stores, so
    /// every key request ends in NotSupportedException.
    /// </summary>
    public class PhoneHomeServerKeyProvider : IPhoneHomeServerKeyProvider
    {
        private static NotSupportedException NoKey()
        {
            return new NotSupportedException("No ProManage service key is stored on this machine.");
        }

        public string GetProManageClientServicesSACKey() => throw NoKey();

        public string GetProManageClientServicesEApiKey() => throw NoKey();

        public string GetProManageWarrantyServicesSACKey() => throw NoKey();

        public string GetProManageWarrantyServicesEApiKey() => throw NoKey();

        public string GetProManageRecommendationServicesSACKey() => throw NoKey();

        public string GetProManageRecommendationServicesEApiKey() => throw NoKey();

        public string GetProManageCaseServicesSACKey() => throw NoKey();

        public string GetProManageCaseServicesEApiKey() => throw NoKey();

        public string GetProManageHBServicesEApiKey() => throw NoKey();
    }
}
