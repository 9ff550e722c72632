namespace Torritix.Services.SupportAssist.SupportAssistTechDirectService.Dto
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The AssetImageDto class.
    /// </summary>
    [DataContract]
    public class AssetImageDto
    {
        /// <summary>
        /// Gets or sets the SystemImageSrc property.
        /// </summary>
        [DataMember]
        public string SystemImageSrc { get; set; }
    }
}
