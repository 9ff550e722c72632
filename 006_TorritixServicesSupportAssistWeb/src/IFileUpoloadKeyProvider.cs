namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// This will provide the necessary details to file uploader
    /// </summary>
    public interface IFileUpoloadKeyProvider
    {
        /// <summary>
        /// Gives back the generated key for file upload.
        /// </summary>
        /// <param name="isClickStreamUpload">Specifies whether it is clickstream upload.</param>
        /// <returns>Registry stored generated Key</returns>
        string GetGeneratedKey(bool isClickStreamUpload);
        /// <summary>
        /// Gives back the generated key for azure file upload.
        /// </summary>
        /// <returns>Registry stored generated Key</returns>
        string GetGeneratedKeyForAzure();
        /// <summary>
        /// Gives back the generated key for heart beat.
        /// </summary>
        /// <returns>Registry stored generated Key (HB SPN): This key is for create and write SPN of API for HB server</returns>
        string GetHBGeneratedKey();
        /// <summary>
        /// Gives back the generated key for warranty check.
        /// </summary>
        /// <returns>Registry stored generated Key</returns>
        string GetWarrantyGeneratedKey();
        /// <summary>
        /// Gives back the generated key for device Details.
        /// </summary>
        /// <returns>Registry stored generated Key</returns>
        string GetAssetGeneratedKey();

        /// <summary>
        /// Gets the Eapi Key Used for time stamp.
        /// </summary>
        /// <returns>EApi Key</returns>
        string GetSiteConfigurationSupportAssistAPIKey();
    }
}
