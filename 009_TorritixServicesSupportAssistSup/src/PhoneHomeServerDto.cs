/*
 * Groups a primary and a secondary customer contact, a registration id, an old profile id, access
 * and refresh tokens, device details and two flags as settable properties, with no logic, defaults
 * or validation.
 */
using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.SupportAssistDTO
{
    public class PhoneHomeServerDto
    {
        public CustomerContact PrimaryContact { get; set; }
        public CustomerContact SecondaryContact { get; set; }
        public bool IsOneToOne { get; set; }
        public string PhoneHomeRegistrationId { get; set; }
        public string OldProfileId { get; set; }
        public string RefreshToken { get; set; }
        public string AccessToken { get; set; }
        public DeviceDetails DeviceDetails { get; set; }
        public bool isKickStart { get; set; }
    }
}
