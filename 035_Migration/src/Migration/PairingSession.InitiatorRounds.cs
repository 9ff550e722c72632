/*
 * Runs the initiating side of a three-round J-PAKE password exchange, with one handler for each
 * incoming round payload. Each handler acts only when role is PairingRole.On. It builds this
 * side's payload for the round and checks the peer's payload. Only if that check passes does it
 * send its own payload and move state to the next phase. A failed check, or any other role, ends
 * the session through CloseAsync. The handlers must follow round order 1, 2, 3 because the shared
 * participant builds each round on the one before it.
 */
using System.Threading.Tasks;
using Org.BouncyCastle.Crypto.Agreement.JPake;

namespace Migration
{
    public sealed partial class PairingSession : IMessageSender, System.IDisposable
    {
        private async Task InitiatorPhase3PayloadHandler(string payload)
        {
            if (role == PairingRole.On)
            {
                log.Debug(LogSource, "InitiatorPhase3PayloadHandler - received phase 3 payload for responder. Calculating keying material");
                // CalculateKeyingMaterial relies on the earlier rounds already having gone through
                // participant. It is computed before the peer's round 3 check because this side's
                // round 3 payload is derived from it.
                sessionSecret = participant.CalculateKeyingMaterial();
                // Both PCs derive the same secret: it keys the settings export's HMAC (RegistryFileManager).
                MigrationSettings.SharedSecret = sessionSecret.ToString(16);
                log.Debug(LogSource, "InitiatorPhase3PayloadHandler - creating round 3 payload");
                JPakeRound3Payload round3Payload = participant.CreateRound3PayloadToSend(sessionSecret);
                log.Debug(LogSource, "InitiatorPhase3PayloadHandler - verifying round 3 payload received");
                if (VerifyRound3Payload(payload))
                {
                    log.Debug(LogSource, "InitiatorPhase3PayloadHandler - sending round 3 payload");
                    await ExchangeRound3Async(round3Payload);
                    // isRoundComplete is set only here, once the last round payload has gone out,
                    // so it marks the whole exchange as finished. The earlier handlers leave it
                    // untouched.
                    isRoundComplete = true;
                    state = PairingPhase.Round4;
                }
                else
                {
                    log.Debug(LogSource, "InitiatorPhase3PayloadHandler - round 3 payload invalid. deregistering listeners");
                    await CloseAsync();
                }
            }
            else
            {
                log.Debug(LogSource, "InitiatorPhase3PayloadHandler - invalid packet. Sending go away");
                // A payload that arrives while role is not On gets no answer; the session is
                // closed instead.
                await CloseAsync();
            }
        }

        private async Task InitiatorPhase2PayloadHandler(string payload)
        {
            if (role == PairingRole.On)
            {
                log.Debug(LogSource, "InitiatorPhase2PayloadHandler - constructing round 2 payload");
                // The round 2 payload is built from the peer's round 1 data, which the previous
                // handler accepted. That is why this handler only makes sense after round 1.
                JPakeRound2Payload round2Payload = participant.CreateRound2PayloadToSend();
                log.Debug(LogSource, "InitiatorPhase2PayloadHandler - validating round 2 payload received");
                if (VerifyRound2Payload(payload))
                {
                    log.Debug(LogSource, "InitiatorPhase2PayloadHandler - sending round 2 payload");
                    await ExchangeRound2Async(round2Payload);
                    state = PairingPhase.Round3;
                }
                else
                {
                    log.Debug(LogSource, "InitiatorPhase2PayloadHandler - Invalid round 3 payload. deregistering listeners");
                    await CloseAsync();
                }
            }
            else
            {
                log.Debug(LogSource, "InitiatorPhase2PayloadHandler - invalid packet. Sending go away");
                await CloseAsync();
            }
        }

        private async Task InitiatorPhase1PayloadHandler(string payload)
        {
            if (role == PairingRole.On)
            {
                log.Debug(LogSource, "InitiatorPhase1PayloadHandler - received phase 1 payload for responder");
                JPakeRound1Payload round1Payload = participant.CreateRound1PayloadToSend();
                log.Debug(LogSource, "InitiatorPhase1PayloadHandler - verifying round 1 payload");
                if (VerifyRound1Payload(payload))
                {
                    log.Debug(LogSource, "InitiatorPhase1PayloadHandler - sending round 1 payload");
                    // This call hands on this side's round 1 payload. It plays the part that
                    // ExchangeRound2Async and ExchangeRound3Async play in the later rounds.
                    await VerifyRound1PayloadAsync(round1Payload);
                    state = PairingPhase.Round2;
                }
                else
                {
                    log.Debug(LogSource, "InitiatorPhase1PayloadHandler - Invalid round 3 payload. deregistering listeners");
                    await CloseAsync();
                }
            }
            else
            {
                log.Debug(LogSource, "InitiatorPhase1PayloadHandler - invalid packet. Sending go away");
                await CloseAsync();
            }
        }
    }
}
