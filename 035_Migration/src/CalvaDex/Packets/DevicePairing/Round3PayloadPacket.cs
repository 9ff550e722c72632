/*
 * Extends PairingPacket with a device id and a MAC tag, and because it inherits ToString, neither
 * new field appears in the logged text.
 */
using System.Diagnostics.CodeAnalysis;

#pragma warning disable SA1402, SA1649

namespace CalvaDex.Packets.DevicePairing
{
    [ExcludeFromCodeCoverage]
    public class Round3PayloadPacket : PairingPacket
    {
        public Round3PayloadPacket()
        {
        }

        public string DeviceId { get; set; }

        public string MacTag { get; set; }
    }
}
