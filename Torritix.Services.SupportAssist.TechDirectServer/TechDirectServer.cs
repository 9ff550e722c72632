using System;
using System.Collections.Generic;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;

namespace Torritix.Services.SupportAssist.TechDirectServer
{
    /// <summary>
    /// The TechDirect client the agent's container (011) registers with the SecureBasic binding and the TechDirect
    /// address. Its service contract is not part of this code base, so every call ends in NotSupportedException.
    /// </summary>
    public class TechDirectServer : ITechDirectServer
    {
        public TechDirectServer(IBindingProvider bindingProvider, IWebServiceChannelFactory channelFactory, string techDirectServer)
        {
            Url = techDirectServer;
        }

        protected string Url { get; private set; }

        private static NotSupportedException NoContract()
        {
            return new NotSupportedException("The TechDirect service contract is not part of this code base.");
        }

        public bool IsTechDirectUser(string accessToken) => throw NoContract();

        public Address ValidateAddress(Address shippingAddress, string accessToken) => throw NoContract();

        public IEnumerable<State> GetStates(string countryCode, string accessToken) => throw NoContract();

        public Country GetCountryInfo(string countryCode, string accessToken) => throw NoContract();

        public IEnumerable<CaseDetails> CaseQuery(string accessToken, DeviceDetails deviceDetails) => throw NoContract();
    }
}
