/*
 * Defines the pairing-request callback; every argument after the shared secret is optional.
 */
using System;

namespace Migration
{
    public delegate void PairingRequestHandler(IPeerSession networkTransport, string hostname, string sharedSecret, long backOffDuration = 0L, bool clientAlive = true, DateTime? startPairingAfter = default, string password = null, bool pairingStoppedDueToInactivity = false);
}
