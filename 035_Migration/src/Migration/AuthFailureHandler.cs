/*
 * Callback signature taking a connection, failed-attempt count, retry delay and device kind.
 */
namespace Migration
{
    public delegate void AuthFailureHandler(IPeerConnection secureNetworkTransport, int numberOfFailedAttempts, long retryDelay, DeviceKind deviceType, bool allClientsLost = false, string codeEntered = "");
}
