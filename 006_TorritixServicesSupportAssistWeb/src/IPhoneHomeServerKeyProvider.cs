namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// Provide information about the PhoneHome server and other keys needed to 
    /// invoke PhoneHome API service methods.
    /// </summary>
    public interface IPhoneHomeServerKeyProvider
    {
        /// <summary>
        /// Gives back the ProManage ClientService WCF's Icm ontact and contact&partner association Key to make create case method.
        /// </summary>
        /// <returns>Registry stored generated Key.</returns>
        string GetProManageClientServicesSACKey();

        /// <summary>
        /// Gets the ProManage ClientService EApi Key.
        /// </summary>
        /// <returns>Registry stored generated Key.</returns>
        string GetProManageClientServicesEApiKey();

        /// <summary>
        /// Gives back the ProManage Warranty Service WCF's SAC Key for Warranty check. 
        /// </summary>
        /// <returns>Registry stored Key for Warranty Check.</returns>
        string GetProManageWarrantyServicesSACKey();

        /// <summary>
        /// Gives back the ProManage Warranty Service WCF's EAPI Key for Warranty check.
        /// </summary>
        /// <returns>Registry stored Key for Warranty Check.</returns>
        string GetProManageWarrantyServicesEApiKey();

        /// <summary>
        /// Gives back the ProManage Recommendation Services WCF's SAC Key for Get recommendations.
        /// </summary>
        /// <returns>Rgistry stored Key to get the recommendations.</returns>
        string GetProManageRecommendationServicesSACKey();

        /// <summary>
        /// Gives back the ProManage Recommendation Services WCF's EAPI Key for Get recommendations.
        /// </summary>
        /// <returns>Rgistry stored Key to get the recommendations.</returns>
        string GetProManageRecommendationServicesEApiKey();

        /// <summary>
        /// Gives back the ProManage Case Services WCF's SAC key.
        /// </summary>
        /// <returns>Registry stored generated Key.</returns>
        string GetProManageCaseServicesSACKey();

        /// <summary>
        /// Gives back the ProManage Case Services WCF's EAPI key.
        /// </summary>
        /// <returns>Registry stored generated Key.</returns>
        string GetProManageCaseServicesEApiKey();

        /// <summary>
        /// Gives back the ProManage HB Services WCF's EAPI key.
        /// </summary>
        /// <returns>Registry stored generated Key.</returns>
        string GetProManageHBServicesEApiKey();
    }
}
