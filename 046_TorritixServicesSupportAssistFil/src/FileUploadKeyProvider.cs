/*
 * Returns the access key for each kind of upload according to the configured environment type.
 * Each method switches on the injected settings' EnvironmentType and reads the matching value from
 * the shared access provider singleton. Click-stream and hardware-based keys come from arrays and
 * are chosen at random on each call; the others are single values. Environments without their own
 * case fall back to the SIT values, except in the site configuration method, which falls back to
 * an empty string.
 */
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using System;

namespace Torritix.Services.SupportAssist.FileUpload
{
    public class FileUploadKeyProvider : IFileUpoloadKeyProvider
    {
        /// <summary>
        /// Only EnvironmentType is read from these settings, and it is read on every call, so a
        /// changed value would apply to the next key request.
        /// </summary>
        private readonly IAppSettings _appSettings;

        public FileUploadKeyProvider(IAppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        /// <summary>
        /// Every day a new click stream file is generated and the total number of files creates
        /// an impact on the server scan engine, as source ip and port are common across the clickStream for an enterprise.
        /// So a set of access cards is available for the clickstream logs, and the client picks one
        /// from the list at random; anyone can be the candidate.
        /// </summary>
        /// <param name="isClickStreamUpload"></param>
        /// <returns></returns>
        public string GetGeneratedKey(bool isClickStreamUpload)
        {
            // FileUpload's override passes its click-feed flag here, so this branch serves
            // click-stream uploads.
            if (isClickStreamUpload)
            {
                Random ran = new Random();
                switch (_appSettings.EnvironmentType)
                {
                    case EEnvironmentType.SIT:
                        // Next(0, Length) returns an index from 0 to Length minus 1, so with three
                        // cards any of 0, 1 or 2 can come back; each array needs at least one
                        // entry, since an empty one gives index 0 and the lookup throws.
                        int sitCnt = ran.Next(0, TorritixServerAccessProvider.Instance.SitClickStreamFileUploadAccessCard.Length);
                        return TorritixServerAccessProvider.Instance.SitClickStreamFileUploadAccessCard[sitCnt];
                    case EEnvironmentType.UAT:
                        int uatCnt = ran.Next(0, TorritixServerAccessProvider.Instance.UATClickStreamFileUploadAccessCard.Length);
                        return TorritixServerAccessProvider.Instance.UATClickStreamFileUploadAccessCard[uatCnt];
                    case EEnvironmentType.PROD:
                        int prodCnt = ran.Next(0, TorritixServerAccessProvider.Instance.ProdClickStreamFileUploadAccessCard.Length);
                        return TorritixServerAccessProvider.Instance.ProdClickStreamFileUploadAccessCard[prodCnt];
                    case EEnvironmentType.PERF:
                        int perfCnt = ran.Next(0, TorritixServerAccessProvider.Instance.PerfClickStreamFileUploadAccessCard.Length);
                        return TorritixServerAccessProvider.Instance.PerfClickStreamFileUploadAccessCard[perfCnt];
                    // Environments not listed here, LOCAL among them, draw from the SIT
                    // click-stream set.
                    default:
                        int defaultCase = ran.Next(0, TorritixServerAccessProvider.Instance.SitClickStreamFileUploadAccessCard.Length);
                        return TorritixServerAccessProvider.Instance.SitClickStreamFileUploadAccessCard[defaultCase];
                }
            }
            else
            {
                // Without the click-stream flag, each environment returns one fixed card, so every
                // normal upload from that environment sends the same key.
                switch (_appSettings.EnvironmentType)
                {
                    case EEnvironmentType.SIT:
                    case EEnvironmentType.UAT:
                        return TorritixServerAccessProvider.Instance.SitFileUploadAccessCard;
                    case EEnvironmentType.PROD:
                        return TorritixServerAccessProvider.Instance.ProdFileUploadAccessCard;
                    case EEnvironmentType.PERF:
                        return TorritixServerAccessProvider.Instance.PerfFileUploadAccessCard;
                    default:
                        return TorritixServerAccessProvider.Instance.SitFileUploadAccessCard;
                }
            }
        }

        /// <summary>
        /// Get Generated Key For Azure file upload
        /// </summary>
        /// <returns></returns>
        public string GetGeneratedKeyForAzure()
        {
            // Takes no click-stream flag, so click-feed and normal uploads through AzureFileUpload
            // share one key per environment, and unlisted environments get the SIT card.
            switch (_appSettings.EnvironmentType)
            {
                case EEnvironmentType.SIT:
                    return TorritixServerAccessProvider.Instance.SitAzureFileUploadAccessCard;
                case EEnvironmentType.UAT:
                    return TorritixServerAccessProvider.Instance.UATAzureFileUploadAccessCard;
                case EEnvironmentType.PROD:
                    return TorritixServerAccessProvider.Instance.ProdAzureFileUploadAccessCard;
                case EEnvironmentType.PERF:
                    return TorritixServerAccessProvider.Instance.PerfAzureFileUploadAccessCard;
                default:
                    return TorritixServerAccessProvider.Instance.SitAzureFileUploadAccessCard;
            }
        }

        /// <summary>
        /// Get key for Hardware based upload
        /// </summary>
        /// <returns></returns>
        public string GetHBGeneratedKey()
        {
            // Uses the same random draw over the hardware-based card arrays, with the same rule
            // that each array must be non-empty; LOCAL is listed with SIT here, which gives the
            // same result as the default case.
            var rand = new Random();
            switch (_appSettings.EnvironmentType)
            {
                case EEnvironmentType.LOCAL:
                case EEnvironmentType.SIT:
                    int sitCnt = rand.Next(0, TorritixServerAccessProvider.Instance.SitHBUploadAccessCard.Length);
                    return TorritixServerAccessProvider.Instance.SitHBUploadAccessCard[sitCnt];
                case EEnvironmentType.UAT:
                    int uatCnt = rand.Next(0, TorritixServerAccessProvider.Instance.UATHBUploadAccessCard.Length);
                    return TorritixServerAccessProvider.Instance.UATHBUploadAccessCard[uatCnt];
                case EEnvironmentType.PROD:
                    int prodCnt = rand.Next(0, TorritixServerAccessProvider.Instance.ProdHBUploadAccessCard.Length);
                    return TorritixServerAccessProvider.Instance.ProdHBUploadAccessCard[prodCnt];
                case EEnvironmentType.PERF:
                    int perfCnt = rand.Next(0, TorritixServerAccessProvider.Instance.PerfHBUploadAccessCard.Length);
                    return TorritixServerAccessProvider.Instance.PerfHBUploadAccessCard[perfCnt];
                default:
                    int defaultCase = rand.Next(0, TorritixServerAccessProvider.Instance.SitHBUploadAccessCard.Length);
                    return TorritixServerAccessProvider.Instance.SitHBUploadAccessCard[defaultCase];
            }
        }

        /// <summary>
        /// Gets the generated key for warranty upload
        /// </summary>
        /// <returns></returns>
        public string GetWarrantyGeneratedKey()
        {
            // One card per environment, with SIT as the fallback for LOCAL and any other unlisted
            // value.
            switch (_appSettings.EnvironmentType)
            {
                case EEnvironmentType.SIT:
                    return TorritixServerAccessProvider.Instance.SitWarrantyUploadAccessCard;
                case EEnvironmentType.UAT:
                    return TorritixServerAccessProvider.Instance.UATWarrantyUploadAccessCard;
                case EEnvironmentType.PROD:
                    return TorritixServerAccessProvider.Instance.ProdWarrantyUploadAccessCard;
                case EEnvironmentType.PERF:
                    return TorritixServerAccessProvider.Instance.PerfWarrantyUploadAccessCard;
                default:
                    return TorritixServerAccessProvider.Instance.SitWarrantyUploadAccessCard;
            }
        }

        /// <summary>
        /// Gets the generated key for asset upload
        /// </summary>
        /// <returns></returns>
        public string GetAssetGeneratedKey()
        {            
            // Same pattern as the warranty key: a single card per environment and SIT for anything
            // unlisted.
            switch (_appSettings.EnvironmentType)
            {
                case EEnvironmentType.SIT:
                    return TorritixServerAccessProvider.Instance.SitAssetUploadAccessCard;
                case EEnvironmentType.UAT:
                    return TorritixServerAccessProvider.Instance.UATAssetUploadAccessCard;
                case EEnvironmentType.PROD:
                    return TorritixServerAccessProvider.Instance.ProdAssetUploadAccessCard;
                case EEnvironmentType.PERF:
                    return TorritixServerAccessProvider.Instance.PerfAssetUploadAccessCard;
                default:
                    return TorritixServerAccessProvider.Instance.SitAssetUploadAccessCard;
            }
        }

        /// <summary>
        /// To get the key for Site Configuration Reporting AWS API in SA Client
        /// </summary>
        /// <returns></returns>
        public string GetSiteConfigurationSupportAssistAPIKey()
        {
            // Unlike the other methods, PERF and every unlisted environment get an empty string,
            // so for those environments no key is available from here.
            switch (_appSettings.EnvironmentType)
            {
                case EEnvironmentType.SIT:
                    return TorritixServerAccessProvider.Instance.SITSiteConfigurationSACApiKey;
                case EEnvironmentType.UAT:
                    return TorritixServerAccessProvider.Instance.UATSiteConfigurationSACApiKey;
                case EEnvironmentType.PROD:
                    return TorritixServerAccessProvider.Instance.PRODSiteConfigurationSACApiKey;
                case EEnvironmentType.PERF:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }
    }
}
