namespace Torritix.Services.SupportAssist.SupportAssistTechDirectService.Dto
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The AssetHeaderDto class.
    /// </summary>
    [DataContract]
    public class AssetHeaderDto
    {
        /// <summary>
        /// Gets or sets the ProductCode property.
        /// </summary>
        [DataMember]
        public string ProductCode { get; set; }
    }
}
