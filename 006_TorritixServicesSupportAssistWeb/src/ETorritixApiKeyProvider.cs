/*
 * Picks the API key or access card for each downstream service from the configured environment
 * type, reading every value from the TorritixServerAccessProvider singleton, which decrypts it on
 * each read. Where the singleton holds a list for an environment, one entry is chosen at random
 * per call, so successive calls may return different entries. Environments a method does not
 * handle yield string.Empty, except the MyAccount key, which falls back to the QA value. No key is
 * cached here and the only state is the injected settings, so the methods can be called in any
 * order.
 */
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    public class ETorritixApiKeyProvider : IETorritixApiKeyProvider
    {
        /// <summary>
        /// Read on every call, so each method switches on the environment value current at that
        /// moment.
        /// </summary>
        private readonly IAppSettings _appSettings;

        public ETorritixApiKeyProvider(IAppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        /// <summary>
        /// Sit and Uat share the pre-prod list, while Prod and Performance each have their own.
        /// rand.Next(0, n) yields an index from 0 to n-1, so with three keys the result is entry 0,
        /// 1 or 2.
        /// </summary>
        public string GetPhoneHomeETorritixApiKey()
        {
            // Created per call and used only to pick an index within the chosen list's bounds.
            Random rand = new Random();
            switch (_appSettings.EnvironmentType)
            {
                case EEnvironmentType.Sit:
                case EEnvironmentType.Uat:
                    // The property is read twice, here for Length and again below for the element,
                    // and each read looks up and decrypts the whole list anew. A list from the
                    // singleton is either null or has at least one element, so when present the
                    // index is in range, though an element can be null if its decryption failed.
                    int PreProdETorritixAccessCardIndex = rand.Next(0, TorritixServerAccessProvider.Instance.ETorritixPreProdEnvAccessCard.Length);
                    return TorritixServerAccessProvider.Instance.ETorritixPreProdEnvAccessCard[PreProdETorritixAccessCardIndex];
                case EEnvironmentType.Prod:
                    int ProdETorritixAccessCardIndex = rand.Next(0, TorritixServerAccessProvider.Instance.ETorritixProdAccessCard.Length);
                    return TorritixServerAccessProvider.Instance.ETorritixProdAccessCard[ProdETorritixAccessCardIndex];
                case EEnvironmentType.Performance:
                    int PerformanceETorritixAccessCardIndex = rand.Next(0, TorritixServerAccessProvider.Instance.ETorritixPerfEnvAccessCard.Length);
                    return TorritixServerAccessProvider.Instance.ETorritixPerfEnvAccessCard[PerformanceETorritixAccessCardIndex];
                // Any other environment gets an empty key rather than an exception.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Only two stored values are used here. Sit, Uat and Prod all return the Prod MyAccount
        /// card, and any other environment, Performance included, falls to default and returns the
        /// QA card. Both are single strings, so no random pick is made.
        /// </summary>
        public string GetMyAccocuntETorritixApiKey() {
            switch (_appSettings.EnvironmentType)
            {
                case EEnvironmentType.Sit:
                case EEnvironmentType.Uat:
                    return TorritixServerAccessProvider.Instance.ProdEnvironmentMyAccountServiceAccessCard;
                case EEnvironmentType.Prod:
                    return TorritixServerAccessProvider.Instance.ProdEnvironmentMyAccountServiceAccessCard;
                default:
                    return TorritixServerAccessProvider.Instance.QaEnvironmentMyAccountServiceAccessCard;
            }
        }

        /// <summary>
        /// Unlike the phone-home key, Sit and Uat read separate heartbeat lists; each branch draws
        /// one entry at random in the same way.
        /// </summary>
        public string GetHeartBeatETorritixApiKey()
        {
            Random rand = new Random();
            switch (_appSettings.EnvironmentType)
            {
                case EEnvironmentType.Sit:
                    int SitHeartBeatETorritixAccessCardIndex = rand.Next(0,TorritixServerAccessProvider.Instance.PreProdEnvironmentHeartBeatETorritixAccessCard.Length);
                    return TorritixServerAccessProvider.Instance.PreProdEnvironmentHeartBeatETorritixAccessCard[SitHeartBeatETorritixAccessCardIndex];
                case EEnvironmentType.Uat:
                    int UatHeartBeatETorritixAccessCardIndex = rand.Next(0, TorritixServerAccessProvider.Instance.UATEnvironmentHeartBeatETorritixAccessCard.Length);
                    return TorritixServerAccessProvider.Instance.UATEnvironmentHeartBeatETorritixAccessCard[UatHeartBeatETorritixAccessCardIndex];
                case EEnvironmentType.Prod:
                    int ProdHeartBeatETorritixAccessCardIndex = rand.Next(0, TorritixServerAccessProvider.Instance.ProdEnvironmentHeartBeatETorritixAccessCard.Length);
                    return TorritixServerAccessProvider.Instance.ProdEnvironmentHeartBeatETorritixAccessCard[ProdHeartBeatETorritixAccessCardIndex];
                case EEnvironmentType.Performance:
                    int PerformanceHeartBeatETorritixAccessCardIndex = rand.Next(0, TorritixServerAccessProvider.Instance.PerformanceEnvironmentHeartBeatETorritixAccessCard.Length);
                    return TorritixServerAccessProvider.Instance.PerformanceEnvironmentHeartBeatETorritixAccessCard[PerformanceHeartBeatETorritixAccessCardIndex];
            }

            // Reached for any environment value the switch does not name.
            return string.Empty;
        }

        /// <summary>
        /// Only Prod holds a list and gets a random entry; Sit, Uat and Performance each map to one
        /// fixed warranty card.
        /// </summary>
        public string GetWarrantyETorritixApiKey() 
        {
            Random rand = new Random();
            switch (_appSettings.EnvironmentType)
            {
                case EEnvironmentType.Sit:
                    return TorritixServerAccessProvider.Instance.PreProdEnvironmentWarrantyETorritixAccessCard;
                case EEnvironmentType.Uat:
                    return TorritixServerAccessProvider.Instance.UATEnvironmentWarrantyETorritixAccessCard;
                case EEnvironmentType.Prod:
                    int ProdWarrantyETorritixAccessCardIndex = rand.Next(0, TorritixServerAccessProvider.Instance.ProdEnvironmentWarrantyETorritixAccessCard.Length);
                    return TorritixServerAccessProvider.Instance.ProdEnvironmentWarrantyETorritixAccessCard[ProdWarrantyETorritixAccessCardIndex];
                case EEnvironmentType.Performance:
                    return TorritixServerAccessProvider.Instance.PerformanceEnvironmentWarrantyETorritixAccessCard;
            }

            return string.Empty;
        }

        /// <summary>
        /// Each handled environment maps to one fixed asset card; any other value gives
        /// string.Empty.
        /// </summary>
        public string GetAssetETorritixApiKey() {
            Random rand = new Random();
            switch (_appSettings.EnvironmentType)
            {
                case EEnvironmentType.Sit:
                    return TorritixServerAccessProvider.Instance.PreProdEnvironmentAssetETorritixAccessCard;
                case EEnvironmentType.Uat:
                    return TorritixServerAccessProvider.Instance.UATEnvironmentAssetETorritixAccessCard;
                case EEnvironmentType.Prod:
                    return TorritixServerAccessProvider.Instance.ProdEnvironmentAssetETorritixAccessCard;
                case EEnvironmentType.Performance:
                    return TorritixServerAccessProvider.Instance.PerformanceEnvironmentAssetETorritixAccessCard;
            }

            return string.Empty;
        }

        /// <summary>
        /// Prod draws at random from a list of home-server configuration keys, while Sit and Uat
        /// read single keys.
        /// </summary>
        public string GetSiteConfigurationEAPIKey()
        {
            Random rand = new Random();
            switch (_appSettings.EnvironmentType)
            {
                case EEnvironmentType.Sit:
                    return TorritixServerAccessProvider.Instance.SITSiteHomeServerConfigurationEApiKey;
                case EEnvironmentType.Uat:
                    return TorritixServerAccessProvider.Instance.UATSiteHomeServerConfigurationEApiKey;
                case EEnvironmentType.Prod:
                    int PRODSiteHomeServerConfigurationEApiKeyIndex = rand.Next(0, TorritixServerAccessProvider.Instance.PRODSiteHomeServerConfigurationEApiKey.Length);
                    return TorritixServerAccessProvider.Instance.PRODSiteHomeServerConfigurationEApiKey[PRODSiteHomeServerConfigurationEApiKeyIndex];
                // Performance is named explicitly but returns the same empty string as the default
                // branch.
                case EEnvironmentType.Performance:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Plain connect key, with one fixed value per environment; the E variant with the same
        /// environment mapping is read by the next method.
        /// </summary>
        public string GetTorritixConnectApiKey()
        {
            Random rand = new Random();
            switch (_appSettings.EnvironmentType)
            {
                case EEnvironmentType.Sit:
                    return TorritixServerAccessProvider.Instance.SitEnvironmentTorritixConnectAccessCard;
                case EEnvironmentType.Uat:
                    return TorritixServerAccessProvider.Instance.UATEnvironmentTorritixConnectAccessCard;
                case EEnvironmentType.Performance:
                    return TorritixServerAccessProvider.Instance.PerfEnvironmentTorritixConnectAccessCard;
                case EEnvironmentType.Prod:
                    return TorritixServerAccessProvider.Instance.ProdEnvironmentTorritixConnectAccessCard;
            }

            // Fallback for environments the switch does not name.
            return string.Empty;
        }

        /// <summary>
        /// Every environment reads the E variant of the connect key.
        /// </summary>
        public string GetTorritixConnectETorritixApiKey()
        {
            Random rand = new Random();
            switch (_appSettings.EnvironmentType)
            {
                case EEnvironmentType.Sit:
                    return TorritixServerAccessProvider.Instance.SitEnvironmentETorritixConnectAccessCard;
                case EEnvironmentType.Uat:
                    return TorritixServerAccessProvider.Instance.UATEnvironmentETorritixConnectAccessCard;
                case EEnvironmentType.Performance:
                    return TorritixServerAccessProvider.Instance.PerfEnvironmentETorritixConnectAccessCard;
                case EEnvironmentType.Prod:
                    return TorritixServerAccessProvider.Instance.ProdEnvironmentETorritixConnectAccessCard;
            }

            return string.Empty;
        }

        /// <summary>
        /// Sit, Uat and Performance read single TechDirect keys; Prod picks randomly from a list,
        /// as in the other Prod branches.
        /// </summary>
        public string GetSupportAssistInTechDirectETorritixApiKey()
        {
            Random rand = new Random();
            switch (_appSettings.EnvironmentType)
            {
                case EEnvironmentType.Sit:
                    return TorritixServerAccessProvider.Instance.SitSupportAssistInTechDirectETorritixApiKey;
                case EEnvironmentType.Uat:
                    return TorritixServerAccessProvider.Instance.UatSupportAssistInTechDirectETorritixApiKey;
                case EEnvironmentType.Performance:
                    return TorritixServerAccessProvider.Instance.PerfSupportAssistInTechDirectETorritixApiKey;
                case EEnvironmentType.Prod:
                    // As elsewhere, Length and the element each trigger a fresh lookup and
                    // decryption of the Prod list.
                    int prodSupportAssistInTechDirectETorritixApiKeyIndex = rand.Next(0, TorritixServerAccessProvider.Instance.ProdSupportAssistInTechDirectETorritixApiKey.Length);
                    return TorritixServerAccessProvider.Instance.ProdSupportAssistInTechDirectETorritixApiKey[prodSupportAssistInTechDirectETorritixApiKeyIndex];
            }

            return string.Empty;
        }

        /// <summary>
        /// Follows the same environment mapping as the TechDirect key above, but reads the Td
        /// access card values.
        /// </summary>
        public string GetSupportAssistInTdAccessCardKey()
        {
            Random rand = new Random();
            switch (_appSettings.EnvironmentType)
            {
                case EEnvironmentType.Sit:
                    return TorritixServerAccessProvider.Instance.SitSupportAssistInTdAccessCard;
                case EEnvironmentType.Uat:
                    return TorritixServerAccessProvider.Instance.UatSupportAssistInTdAccessCard;
                case EEnvironmentType.Performance:
                    return TorritixServerAccessProvider.Instance.PerfSupportAssistInTdAccessCard;
                case EEnvironmentType.Prod:
                    // Random index from 0 to Length-1 over the Prod access-card list; a list with
                    // one entry always yields index 0.
                    int prodSupportAssistInSupportAssistInTdAccessCard = rand.Next(0, TorritixServerAccessProvider.Instance.ProdSupportAssistInTdAccessCard.Length);
                    return TorritixServerAccessProvider.Instance.ProdSupportAssistInTdAccessCard[prodSupportAssistInSupportAssistInTdAccessCard];
            }

            return string.Empty;
        }
    }
}
