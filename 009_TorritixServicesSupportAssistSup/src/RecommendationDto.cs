/*
 * Groups filtered alerts, a batch id, two token forms, registration and device data, FusId and an
 * anonymous-upload flag as settable properties, unchecked.
 */
using Torritix.Services.SupportAssist.DomainModel;
using System.Collections.Generic;

namespace Torritix.Services.SupportAssist.SupportAssistDTO
{
    public class RecommendationDto
    {
        /// <summary>
        /// Being IEnumerable, a lazy sequence assigned here is re-evaluated on each enumeration.
        /// </summary>
        public IEnumerable<Alert> FilteredAlerts { get; set; }
        public string BatchId { get; set; }
        public MyAccountToken Token { get; set; }
        public string AccessToken { get; set; }
        public string RegistrationId { get; set; }
        public DeviceDetails Device { get; set; }
        public string FusId { get; set; }
        public bool IsAnonymousUpload { get; set; }
    }
}
