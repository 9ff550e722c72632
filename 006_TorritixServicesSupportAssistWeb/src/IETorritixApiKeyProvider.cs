namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// Provide information about the API key needed to 
    /// work with web service
    /// </summary>
    public interface IETorritixApiKeyProvider
    {
        /// <summary>
        /// PhoneHome WCF API Key.
        /// </summary>
        /// <returns>Registry stored API Key</returns>
        string GetPhoneHomeETorritixApiKey();

        /// <summary>
        /// MyAccount WCF API Key.
        /// </summary>
        /// <returns>Registry stored API Key</returns>

        string GetMyAccocuntETorritixApiKey();

        /// <summary>
        /// HeartBeat WCF API Key.
        /// </summary>
        /// <returns>Registry stored API Key</returns>

        string GetHeartBeatETorritixApiKey();

        /// <summary>
        /// Warranty Check service WCF API Key.
        /// </summary>
        /// <returns>Registry stored API Key</returns>
        string GetWarrantyETorritixApiKey();

        /// <summary>
        /// Asset Device details service WCF API Key.
        /// </summary>
        /// <returns>Registry stored API Key</returns>
        string GetAssetETorritixApiKey();

        /// <summary>
        /// Site Configurations SAC API Key.
        /// </summary>
        /// <returns>Registry stored API Key</returns>
        string GetSiteConfigurationEAPIKey();

        /// <summary>
        /// Torritix Connect WCF API Key.
        /// </summary>
        /// <returns>Registry stored API Key</returns>
        string GetTorritixConnectApiKey();

        /// <summary>
        /// TorritixConnect ETorritix API Key
        /// </summary>
        /// <returns>ETorritix API Key</returns>
        string GetTorritixConnectETorritixApiKey();

        /// <summary>
        /// Returns supportassist in TD access card key.
        /// </summary>
        /// <returns>SupportassistInTDAccesCardKey</returns>
        string GetSupportAssistInTdAccessCardKey();

        /// <summary>
        /// Gets the IPSec Key for Techdirect Service calls
        /// </summary>
        /// <returns>IPSec Key</returns>
        string GetSupportAssistInTechDirectETorritixApiKey();
    }
}
