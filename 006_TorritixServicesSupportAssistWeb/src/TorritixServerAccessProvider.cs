/*
 * Holds named, encrypted key values and hands them out in clear through one property per key,
 * behind a lazily created process-wide singleton. InjectValues appends entries to a list that
 * every getter searches by name. Nothing is decrypted or cached up front, so each property read
 * repeats the lookup and decryption. Single-value properties decrypt only the first stored string
 * and list properties decrypt every string. The ProManage properties pass a separate key provider,
 * and the rest use the default one. A name with no entry, or an entry with no stored strings,
 * reads as null.
 */
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using System;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// Sealed with a private constructor, so Instance is the only way to obtain an object.
    /// </summary>
    public sealed class TorritixServerAccessProvider
    {
        #region Private Members

        /// <summary>
        /// Marked volatile so that a thread seeing a non-null reference outside the lock also sees
        /// a fully constructed object.
        /// </summary>
        private static volatile TorritixServerAccessProvider _instance;
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(TorritixServerAccessProvider));
        /// <summary>
        /// Lock object guarding the one-time creation in Instance.
        /// </summary>
        private static object syncRoot= new Object();

        /// <summary>
        /// List of name and encrypted-value entries; it grows through InjectValues and is searched
        /// by name on every property read.
        /// </summary>
        private KeyValueMapperInfo _keyValueMapperInfo;
        private IEncryptionDecryption _encrypter;
        /// <summary>
        /// Default key provider handed to decryption when a getter names none.
        /// </summary>
        private IKeyProvider _keyProvider;
        /// <summary>
        /// Alternate key provider, passed only by the ProManage key properties.
        /// </summary>
        private IKeyProvider _proManageKeyProvider;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the collaborators once; they live as long as the singleton.
        /// </summary>
        private TorritixServerAccessProvider()
        {
            _encrypter = new EncryptionDecryption();
            _keyProvider = new CodeAccessProvider();
            _proManageKeyProvider = new ProManageKeyProvider();
            _keyValueMapperInfo = new KeyValueMapperInfo();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Uses double-checked locking. The unlocked check keeps the common path free of the lock,
        /// and the second check inside the lock stops two threads that both saw null from each
        /// creating an instance.
        /// </summary>
        public static TorritixServerAccessProvider Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                            _instance = new TorritixServerAccessProvider();
                    }
                }

                return _instance;
            }
        }

        #endregion

        #region End Point key Properties

        /// <summary>
        /// Each property below passes a fixed string as its lookup name. Renaming a property leaves
        /// the entry it reads unchanged, but editing the string changes which entry it reads.
        /// </summary>
        public string QaEnvironmentMyAccountServiceAccessCard
        {
            get { return GetStringValue("QaEnvironmentMyAccountServiceAccessCard"); }
        }

        public string ProdEnvironmentMyAccountServiceAccessCard
        {
            get { return GetStringValue("ProdEnvironmentMyAccountServiceAccessCard"); }
        }

        public string SitFileUploadAccessCard
        {
            get { return GetStringValue("SitFileUploadAccessCard"); }
        }

        public string ProdFileUploadAccessCard
        {
            get { return GetStringValue("ProdFileUploadAccessCard"); }
        }

        public string PerfFileUploadAccessCard
        {
            get { return GetStringValue("PerfFileUploadAccessCard"); }
        }

        public string SitAzureFileUploadAccessCard
        {
            get { return GetStringValue("SitAzureFileUploadAccessCard"); }
        }

        public string UATAzureFileUploadAccessCard
        {
            get { return GetStringValue("UATAzureFileUploadAccessCard"); }
        }

        public string ProdAzureFileUploadAccessCard
        {
            get { return GetStringValue("ProdAzureFileUploadAccessCard"); }
        }

        public string PerfAzureFileUploadAccessCard
        {
            get { return GetStringValue("PerfAzureFileUploadAccessCard"); }
        }

        /// <summary>
        /// Array properties return every decrypted entry for the name, or null when the name is
        /// missing, and a fresh array is built on each read.
        /// </summary>
        public string[] SitClickStreamFileUploadAccessCard
        {
            get { return GetStringArrayValue("SitClickStreamFileUploadAccessCard"); }
        }

        public string[] UATClickStreamFileUploadAccessCard
        {
            get { return GetStringArrayValue("UATClickStreamFileUploadAccessCard"); }
        }

        public string[] ProdClickStreamFileUploadAccessCard
        {
            get { return GetStringArrayValue("ProdClickStreamFileUploadAccessCard"); }
        }

        public string[] PerfClickStreamFileUploadAccessCard
        {
            get { return GetStringArrayValue("PerfClickStreamFileUploadAccessCard"); }
        }

        public string[] ETorritixPreProdEnvAccessCard
        {
            get { return GetStringArrayValue("ETorritixPreProdEnvAccessCard"); }
        }

        public string[] ETorritixPerfEnvAccessCard
        {
            get { return GetStringArrayValue("ETorritixPerfEnvAccessCard"); }
        }

        public string[] ETorritixProdAccessCard
        {
            get { return GetStringArrayValue("ETorritixProdAccessCard"); }
        }

        public string[] PreProdEnvironmentHeartBeatETorritixAccessCard
        {
            get { return GetStringArrayValue("PreProdEnvironmentHeartBeatETorritixAccessCard"); }
        }

        public string[] UATEnvironmentHeartBeatETorritixAccessCard
        {
            get { return GetStringArrayValue("UATEnvironmentHeartBeatETorritixAccessCard"); }
        }

        public string[] ProdEnvironmentHeartBeatETorritixAccessCard
        {
            get { return GetStringArrayValue("ProdEnvironmentHeartBeatETorritixAccessCard"); }
        }

        public string[] PerformanceEnvironmentHeartBeatETorritixAccessCard
        {
            get { return GetStringArrayValue("PerformanceEnvironmentHeartBeatETorritixAccessCard"); }
        }

        public string[] SitHBUploadAccessCard
        {
            get { return GetStringArrayValue("SitHBUploadAccessCard"); }
        }

        public string[] UATHBUploadAccessCard
        {
            get { return GetStringArrayValue("UATHBUploadAccessCard"); }
        }

        public string[] ProdHBUploadAccessCard
        {
            get { return GetStringArrayValue("ProdHBUploadAccessCard"); }
        }

        public string[] PerfHBUploadAccessCard
        {
            get { return GetStringArrayValue("PerfHBUploadAccessCard"); }
        }

        public string SitWarrantyUploadAccessCard
        {
            get { return GetStringValue("SitWarrantyUploadAccessCard"); }
        }

        public string UATWarrantyUploadAccessCard
        {
            get { return GetStringValue("UATWarrantyUploadAccessCard"); }
        }

        public string ProdWarrantyUploadAccessCard
        {
            get { return GetStringValue("ProdWarrantyUploadAccessCard"); }
        }

        public string PerfWarrantyUploadAccessCard
        {
            get { return GetStringValue("PerfWarrantyUploadAccessCard"); }
        }

        public string PreProdEnvironmentWarrantyETorritixAccessCard
        {
            get { return GetStringValue("PreProdEnvironmentWarrantyETorritixAccessCard"); }
        }

        public string UATEnvironmentWarrantyETorritixAccessCard
        {
            get { return GetStringValue("UATEnvironmentWarrantyETorritixAccessCard"); }
        }

        /// <summary>
        /// Prod warranty keys are a list while the other environments hold one string, matching the
        /// random Prod pick in the key provider.
        /// </summary>
        public string[] ProdEnvironmentWarrantyETorritixAccessCard
        {
            get { return GetStringArrayValue("ProdEnvironmentWarrantyETorritixAccessCard"); }
        }

        public string PerformanceEnvironmentWarrantyETorritixAccessCard
        {
            get { return GetStringValue("PerformanceEnvironmentWarrantyETorritixAccessCard"); }
        }

        public string SitAssetUploadAccessCard
        {
            get { return GetStringValue("SitAssetUploadAccessCard"); }
        }

        public string UATAssetUploadAccessCard
        {
            get { return GetStringValue("UATAssetUploadAccessCard"); }
        }

        public string ProdAssetUploadAccessCard
        {
            get { return GetStringValue("ProdAssetUploadAccessCard"); }
        }

        public string PerfAssetUploadAccessCard
        {
            get { return GetStringValue("PerfAssetUploadAccessCard"); }
        }

        public string PreProdEnvironmentAssetETorritixAccessCard
        {
            get { return GetStringValue("PreProdEnvironmentAssetETorritixAccessCard"); }
        }

        public string UATEnvironmentAssetETorritixAccessCard
        {
            get { return GetStringValue("UATEnvironmentAssetETorritixAccessCard"); }
        }

        public string ProdEnvironmentAssetETorritixAccessCard
        {
            get { return GetStringValue("ProdEnvironmentAssetETorritixAccessCard"); }
        }

        public string PerformanceEnvironmentAssetETorritixAccessCard
        {
            get { return GetStringValue("PerformanceEnvironmentAssetETorritixAccessCard"); }
        }

        public string SITSiteConfigurationSACApiKey
        {
            get { return GetStringValue("SITSiteConfigurationSACApiKey"); }
        }

        public string SITSiteHomeServerConfigurationEApiKey
        {
            get { return GetStringValue("SITSiteHomeServerConfigurationEApiKey"); }
        }

        public string UATSiteConfigurationSACApiKey
        {
            get { return GetStringValue("UATSiteConfigurationSACApiKey"); }
        }

        public string UATSiteHomeServerConfigurationEApiKey
        {
            get { return GetStringValue("UATSiteHomeServerConfigurationEApiKey"); }
        }

        public string PRODSiteConfigurationSACApiKey
        {
            get { return GetStringValue("PRODSiteConfigurationSACApiKey"); }
        }

        /// <summary>
        /// Only the Prod home-server configuration key is a list; Sit and Uat are single strings.
        /// </summary>
        public string[] PRODSiteHomeServerConfigurationEApiKey
        {
            get { return GetStringArrayValue("PRODSiteHomeServerConfigurationEApiKey"); }
        }

        #region private methods

        /// <summary>
        /// Finds the first entry whose Name equals propertyName (ordinal, case-sensitive) and
        /// decrypts only its first stored string. It uses the given provider, or the default one
        /// when none is passed. Returns null when the store or entry is missing or the entry holds
        /// no strings, and string.Empty when decryption throws.
        /// </summary>
        private string GetStringValue(string propertyName, IKeyProvider provider = null)
        {
            if (_keyValueMapperInfo == null)
                return null;

            // Find returns the first match, so if a name is added twice the earlier entry wins.
            var valueMapper = _keyValueMapperInfo.KeyValue.Find(x => x.Name == propertyName);

            if (valueMapper == null || valueMapper.Value.Length == 0)
                return null;

            // Starts as string.Empty, so a failed decryption falls through and returns an empty
            // string rather than null.
            string value = string.Empty;
            try
            {
                // The provider argument overrides _keyProvider for this call only; the stored
                // providers never change.
                value = _encrypter.DecryptString(valueMapper.Value[0], (provider == null ? _keyProvider : provider));
                return value;
            }
            catch (Exception e)
            {
                // Only the exception message is logged, without the property name, and the caller
                // just sees an empty string.
                Logger.Error($"error occured while decrypting access key code. {e.Message}");
            }

            return value;
        }

        /// <summary>
        /// Performs the same lookup as GetStringValue, but decrypts every stored string in order
        /// into a new array of the same length. For example, an entry holding three strings gives a
        /// result with three elements at indexes 0 to 2.
        /// </summary>
        private string[] GetStringArrayValue(string propertyName, IKeyProvider provider = null)
        {
            if (_keyValueMapperInfo == null)
                return null;

            var valueMapper = _keyValueMapperInfo.KeyValue.Find(x => x.Name == propertyName);

            // An entry with no strings reads as null rather than an empty array, so any array
            // returned has at least one element.
            if (valueMapper == null || valueMapper.Value.Length == 0)
                return null;

            string[] value = null;

            try
            {
                // Allocated before the loop, so a failure partway through leaves the earlier
                // elements filled and the rest null, and that partial array is returned after
                // logging. For example, if the second of three strings fails, the result is first,
                // null, null.
                value = new string[valueMapper.Value.Length];

                for (int i = 0; i < valueMapper.Value.Length; i++)
                {
                    // Every element uses the same provider, and a failure on any one stops the
                    // loop.
                    value[i] = _encrypter.DecryptString(valueMapper.Value[i], (provider == null ? _keyProvider : provider));
                }

                return value;
            }
            catch (Exception e)
            {
                Logger.Error($"error occured while decrypting access key code. {e.Message}");
            }

            return value;
        }

        #endregion private methods
        #endregion  End Point key Properties

        #region Injection method

        /// <summary>
        /// Appends the given entries to the store without replacing anything; a null argument or an
        /// empty list is ignored. Because lookups take the first match, a name already present
        /// keeps its old value even after a later injection supplies a new one.
        /// </summary>
        public void InjectValues(KeyValueMapperInfo keyValueMapperInfo)
        {
            // Count is read on the argument's KeyValue, so that list must exist whenever the
            // argument itself is non-null.
            if(keyValueMapperInfo==null || keyValueMapperInfo.KeyValue.Count == 0)
                return;

            _keyValueMapperInfo.KeyValue.AddRange(keyValueMapperInfo.KeyValue);
        }
        #endregion

        #region ConectETorritix Properties

        /// <summary>
        /// Connect access cards: the plain and E variants are separate entries for each
        /// environment.
        /// </summary>
        public string SitEnvironmentTorritixConnectAccessCard
        {
            get { return GetStringValue("SitEnvironmentTorritixConnectAccessCard"); }
        }

        public string UATEnvironmentTorritixConnectAccessCard
        {
            get { return GetStringValue("UATEnvironmentTorritixConnectAccessCard"); }
        }

        public string ProdEnvironmentTorritixConnectAccessCard
        {
            get { return GetStringValue("ProdEnvironmentTorritixConnectAccessCard"); }
        }

        public string PerfEnvironmentTorritixConnectAccessCard
        {
            get { return GetStringValue("PerfEnvironmentTorritixConnectAccessCard"); }
        }

        public string SitEnvironmentETorritixConnectAccessCard
        {
            get { return GetStringValue("SitEnvironmentETorritixConnectAccessCard"); }
        }

        public string UATEnvironmentETorritixConnectAccessCard
        {
            get { return GetStringValue("UATEnvironmentETorritixConnectAccessCard"); }
        }

        public string ProdEnvironmentETorritixConnectAccessCard
        {
            get { return GetStringValue("ProdEnvironmentETorritixConnectAccessCard"); }
        }

        public string PerfEnvironmentETorritixConnectAccessCard
        {
            get { return GetStringValue("PerfEnvironmentETorritixConnectAccessCard"); }
        }

        #endregion

        #region CastingHelper Properties

        /// <summary>
        /// Single keys outside the per-environment groups, decrypted with the default provider.
        /// </summary>
        public string CastingHelperKey
        {
            get { return GetStringValue("CastingHelperKey"); }
        }

        #endregion

        #region CryptoHelper Properties

        public string CryptoHelperKey
        {
            get { return GetStringValue("CryptoHelperKey"); }
        }

        #endregion

        #region ProManage ClientServices Properties

        /// <summary>
        /// From here through the PROD group, every property passes _proManageKeyProvider, so
        /// decryption of these entries uses that provider instead of the default one.
        /// </summary>
        public string DITProManageClientServicesSACKey
        {
            get { return GetStringValue("DITProManageClientServicesSACKey", _proManageKeyProvider); }
        }

        public string SITProManageClientServicesSACKey
        {
            get { return GetStringValue("SITProManageClientServicesSACKey", _proManageKeyProvider); }
        }

        public string DITProManageClientServicesEApiKey
        {
            get { return GetStringValue("DITProManageClientServicesEApiKey", _proManageKeyProvider); }
        }

        public string SITProManageClientServicesEApiKey
        {
            get { return GetStringValue("SITProManageClientServicesEApiKey", _proManageKeyProvider); }
        }
        #endregion

        #region ProManage WarrantyServices Properties

        public string DITProManageWarrantyServicesSACKey
        {
            get { return GetStringValue("DITProManageWarrantyServicesSACKey", _proManageKeyProvider); }
        }

        public string SITProManageWarrantyServicesSACKey
        {
            get { return GetStringValue("SITProManageWarrantyServicesSACKey", _proManageKeyProvider); }
        }

        public string DITProManageWarrantyServicesEApiKey
        {
            get { return GetStringValue("DITProManageWarrantyServicesEApiKey", _proManageKeyProvider); }
        }

        public string SITProManageWarrantyServicesEApiKey
        {
            get { return GetStringValue("SITProManageWarrantyServicesEApiKey", _proManageKeyProvider); }
        }

        #endregion

        #region ProManage RecommendationServices Properties

        public string DITProManageRecommendationServicesSACKey
        {
            get { return GetStringValue("DITProManageRecommendationServicesSACKey", _proManageKeyProvider); }
        }

        public string SITProManageRecommendationServicesSACKey
        {
            get { return GetStringValue("SITProManageRecommendationServicesSACKey", _proManageKeyProvider); }
        }

        public string DITProManageRecommendationServicesEApiKey
        {
            get { return GetStringValue("DITProManageRecommendationServicesEApiKey", _proManageKeyProvider); }
        }

        public string SITProManageRecommendationServicesEApiKey
        {
            get { return GetStringValue("SITProManageRecommendationServicesEApiKey", _proManageKeyProvider); }
        }

        #endregion

        #region ProManage CaseServices Properties

        public string DITProManageCaseServicesSACKey
        {
            get { return GetStringValue("DITProManageCaseServicesSACKey", _proManageKeyProvider); }
        }

        public string SITProManageCaseServicesSACKey
        {
            get { return GetStringValue("SITProManageCaseServicesSACKey", _proManageKeyProvider); }
        }

        public string DITProManageCaseServicesEApiKey
        {
            get { return GetStringValue("DITProManageCaseServicesEApiKey", _proManageKeyProvider); }
        }

        public string SITProManageCaseServicesEApiKey
        {
            get { return GetStringValue("SITProManageCaseServicesEApiKey", _proManageKeyProvider); }
        }

        #endregion

        #region UAT keys

        /// <summary>
        /// UAT ProManage keys, one single value for each service and key kind.
        /// </summary>
        public string UATProManageClientServicesSACKey
        {
            get { return GetStringValue("UATProManageClientServicesSACKey", _proManageKeyProvider); }
        }

        public string UATProManageClientServicesEApiKey
        {
            get { return GetStringValue("UATProManageClientServicesEApiKey",
                _proManageKeyProvider); }
        }

        public string UATProManageWarrantyServicesSACKey
        {
            get { return GetStringValue("UATProManageWarrantyServicesSACKey",
                _proManageKeyProvider); }
        }

        public string UATProManageWarrantyServicesEApiKey
        {
            get { return GetStringValue("UATProManageWarrantyServicesEApiKey",
                _proManageKeyProvider); }
        }

        public string UATProManageRecommendationServicesSACKey
        {
            get { return GetStringValue("UATProManageRecommendationServicesSACKey",
                _proManageKeyProvider); }
        }

        public string UATProManageRecommendationServicesEApiKey
        {
            get { return GetStringValue("UATProManageRecommendationServicesEApiKey",
                _proManageKeyProvider); }
        }

        public string UATProManageCaseServicesSACKey
        {
            get { return GetStringValue("UATProManageCaseServicesSACKey",
                _proManageKeyProvider); }
        }

        public string UATProManageCaseServicesEApiKey
        {
            get { return GetStringValue("UATProManageCaseServicesEApiKey",
                _proManageKeyProvider); }
        }
        #endregion

        #region PROD keys

        /// <summary>
        /// PROD has single-value SAC keys only; its E API keys for PH and HB below are lists.
        /// </summary>
        public string PRODProManageClientServicesSACKey
        {
            get { return GetStringValue("PRODProManageClientServicesSACKey",
                _proManageKeyProvider); }
        }

        public string PRODProManageWarrantyServicesSACKey
        {
            get { return GetStringValue("PRODProManageWarrantyServicesSACKey",
                _proManageKeyProvider); }
        }

        public string PRODProManageRecommendationServicesSACKey
        {
            get { return GetStringValue("PRODProManageRecommendationServicesSACKey",
                _proManageKeyProvider); }
        }

        public string PRODProManageCaseServicesSACKey
        {
            get { return GetStringValue("PRODProManageCaseServicesSACKey",
                _proManageKeyProvider); }
        }

        /// <summary>
        /// List form with the ProManage provider: every stored string is decrypted with it.
        /// </summary>
        public string[] PRODProManagePHServicesEApiKey
        {
            get { return GetStringArrayValue("PRODProManagePHServicesEApiKey",
                _proManageKeyProvider); }
        }

        public string[] PRODProManageHBServicesEApiKey
        {
            get { return GetStringArrayValue("PRODProManageHBServicesEApiKey",
                _proManageKeyProvider); }
        }

        #endregion

        #region SupportAssistInTechDirect Properties

        /// <summary>
        /// The Sit, Uat and Perf TechDirect keys are single strings; the Prod key below is a list.
        /// </summary>
        public string SitSupportAssistInTechDirectETorritixApiKey
        {
            get { return GetStringValue("SitSupportAssistInTechDirectETorritixApiKey"); }
        }

        public string UatSupportAssistInTechDirectETorritixApiKey
        {
            get { return GetStringValue("UatSupportAssistInTechDirectETorritixApiKey"); }
        }

        public string PerfSupportAssistInTechDirectETorritixApiKey
        {
            get { return GetStringValue("PerfSupportAssistInTechDirectETorritixApiKey"); }
        }

        /// <summary>
        /// Read by the key provider, which picks one element at random per call.
        /// </summary>
        public string[] ProdSupportAssistInTechDirectETorritixApiKey
        {
            get { return GetStringArrayValue("ProdSupportAssistInTechDirectETorritixApiKey"); }
        }
        #endregion

        #region SupportAssistInTD Properties

        public string SitSupportAssistInTdAccessCard
        {
            get { return GetStringValue("SitSupportAssistInTdAccessCard"); }
        }

        public string UatSupportAssistInTdAccessCard
        {
            get { return GetStringValue("UatSupportAssistInTdAccessCard"); }
        }

        public string PerfSupportAssistInTdAccessCard
        {
            get { return GetStringValue("PerfSupportAssistInTdAccessCard"); }
        }

        /// <summary>
        /// As with the TechDirect keys, only Prod holds a list of access cards.
        /// </summary>
        public string[] ProdSupportAssistInTdAccessCard
        {
            get { return GetStringArrayValue("ProdSupportAssistInTdAccessCard"); }
        }
        #endregion
    }
}
