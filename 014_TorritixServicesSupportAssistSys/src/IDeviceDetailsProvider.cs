/*
 * Declares the device details and IP address lookups that DeviceDetailsProvider implements.
 */
using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.SystemDetailsProvider
{
    public interface IDeviceDetailsProvider
    {
        DeviceDetails GetDeviceDetails();
        string GetIpAddress();
    }
}
