using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// Defines methods and properties of base file upload operator member
    /// </summary>
    public interface IBaseFileUpload
    {
        /// <summary>
        /// Uploads file and handles file upload failure case
        /// </summary>
        /// <param name="fileName">File name to be uploaded</param>
        /// <param name="isClickFeedUpload">True, if click feed is to be uploaded; else False</param>
        FusDetails UploadFile(string fileName, CustomerContact customerContact, bool isPeriodic, string batchId, string accessToken, DeviceDetails deviceDetails, bool isClickFeedUpload = false, string regId = "");
    }
}
