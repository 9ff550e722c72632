/*
 * Handles the responder's side of rounds 1 and 2 of a pairing exchange, with each step advancing a
 * shared phase field. Both handlers first require the session's role to be Off and close the
 * session otherwise, then verify the incoming payload and close it if the check fails. A valid
 * round 1 payload moves the phase to Round2 and sends the round 2 reply. A valid round 2 payload
 * derives keying material, publishes it through MigrationSettings.SharedSecret, sets Round3 and
 * sends round 3.
 */
namespace Migration
{
    using System;
    using System.Security.Cryptography;
    using System.Threading.Tasks;

    /// <summary>
    /// Pairing session; the responder validates the round 1 and round 2 payloads
    /// and proceeds to send its next round payload
    /// </summary>
    public sealed partial class PairingSession : IMessageSender, IDisposable
    {
        /// <summary>
        /// Received a round 2 completeness payload request
        /// </summary>
        /// <param name="actualPayload">actual payload</param>
        /// <returns>void</returns>
        private async Task OnRound2PayloadReceived(string actualPayload)
        {
            // Any role other than Off means this session is not responding, so the payload is
            // dropped without being checked and the session closes, and the return keeps the
            // verification below from running.
            if (this.role != PairingRole.Off)
            {
                log.Debug(LogSource, "ResponderPhase2PayloadHandler - invalid packet. Sending go away");
                await this.CloseAsync();
                return;
            }

            log.Debug(LogSource, "ResponderPhase2PayloadHandler - received phase 2 payload for initaitor");
            if (this.VerifyRound2Payload(actualPayload))
            {
                log.Debug(LogSource, "ResponderPhase2PayloadHandler - calculating keying material");
                // Keying material is derived only after round 2 verifies, and it is stored both on
                // the session and in MigrationSettings before the round 3 send begins.
                this.sessionSecret = this.participant.CalculateKeyingMaterial();
                MigrationSettings.SharedSecret = this.sessionSecret.ToString(16);
                log.Debug(LogSource, "ResponderPhase2PayloadHandler - sending round 3 payload");
                // Set before the await, so the round 3 exchange already sees Round3 as the current
                // phase.
                this.state = PairingPhase.Round3;
                await this.ExchangeRound3Async();
            }
            else
            {
                log.Debug(LogSource, "ResponderPhase2PayloadHandler - Invalid round 2 payload. deregistering listeners");
                await this.CloseAsync();
            }
        }

        /// <summary>
        /// Received a round 1 completeness payload request
        /// </summary>
        /// <param name="actualPayload">actual payload</param>
        /// <returns>void</returns>
        private async Task OnRound1PayloadReceived(string actualPayload)
        {
            if (this.role != PairingRole.Off)
            {
                log.Debug(LogSource, "ResponderPhase1PayloadHandler - invalid packet. Sending go away");
                await this.CloseAsync();
                return;
            }

            log.Debug(LogSource, "ResponderPhase1PayloadHandler - received phase 1 payload for initaitor");
            if (this.VerifyRound1Payload(actualPayload))
            {
                log.Debug(LogSource, "ResponderPhase1PayloadHandler - sending round 2 packet");
                // Same order as round 2, with the phase set first and then the send, but no secret
                // is computed at this stage.
                this.state = PairingPhase.Round2;
                await this.ExchangeRound2Async();
            }
            else
            {
                log.Debug(LogSource, "ResponderPhase1PayloadHandler - Invalid round 1 payload. deregistering listeners");
                await this.CloseAsync();
            }
        }

        private enum PairingPhase : int
        {
            None = 0,
            Round1 = 1,
            Round2 = 2,
            Round3 = 3,
            Round4 = 4,
            GoAway = 5,
            Complete = 6,
        }

        /// <summary>
        /// Eight 16-bit fields kept in declaration order, which is the default layout for a C#
        /// struct.
        /// </summary>
        public struct NativeSystemTime
        {
            public short Slot1;
            public short Slot2;
            public short Slot3;
            public short Slot4;
            public short Slot5;
            public short Slot6;
            public short Slot7;
            public short Slot8;
        }

        private enum PairingRole : int
        {
            Off = 0,
            On = 1,
        }
    }
}
