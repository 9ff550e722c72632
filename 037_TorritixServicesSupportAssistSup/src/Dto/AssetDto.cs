namespace Torritix.Services.SupportAssist.SupportAssistTechDirectService.Dto
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The AssetDto class.
    /// </summary>
    [DataContract]
    public class AssetDto
    {
        /// <summary>
        /// Gets or sets the Header property.
        /// </summary>
        [DataMember]
        public AssetHeaderDto Header { get; set; }
    }
}
