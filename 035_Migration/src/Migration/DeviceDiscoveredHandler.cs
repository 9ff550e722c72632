/*
 * Callback signature reporting a discovered device's hostname, manufacturer, model and DeviceKind.
 */
using MimeLio;

namespace Migration
{
    public delegate void DeviceDiscoveredHandler(string hostname, string manufacturer, string model, DeviceKind currentDeviceType);

}
