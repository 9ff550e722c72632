/*
 * Carries one upload's inputs from UploadFile into the shared upload path, which also writes
 * AccessToken, IsAnonymousUpload and UploadType back into it before the request is built.
 */
using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.FileUpload
{
    public class FileUploadRequestParams
    {
        public string Url { get; set; }
        public string AccessToken { get; set; }
        public string Filename { get; set; }
        public string UploadType { get; set; }
        public CustomerContact CustomerContact { get; set; }
        public DeviceDetails DeviceDetails { get; set; }
        public bool IsAnonymousUpload { get; set; }
        public string RegId { get; set; }
        /// <summary>
        /// Internal setters mean only code in the same assembly can set these two flags.
        /// </summary>
        public bool IsPeriodic { get; internal set; }
        public bool IsClickFeedUpload { get; internal set; }
    }
}
