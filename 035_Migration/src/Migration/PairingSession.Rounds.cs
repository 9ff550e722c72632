/*
 * Sends the J-PAKE handshake packets and the terminate packet for a pairing session over its
 * transport. Each send method builds a string packet, encodes it as UTF-8 and awaits
 * transport.SendAsync before returning. The round 1 and round 2 entry points without arguments
 * first ask the participant for its own payload, then hand it to an overload that builds and sends
 * the packet. Round 3 has no such entry point here: its caller supplies the payload. The go-away
 * path also detaches the session's event handlers once its packet has gone out.
 */
using System;
using System.Threading.Tasks;
using Org.BouncyCastle.Crypto.Agreement.JPake;

namespace Migration
{
    public sealed partial class PairingSession : IMessageSender, IDisposable
    {
        /// <summary>
        /// Handlers are detached only after the send has been awaited, so if SendAsync throws,
        /// DetachHandlers is never reached and the handlers stay attached.
        /// </summary>
        private async Task SendGoAway()
        {
            log.Debug(LogSource, "SendGoAway - constructing packet");
            string packet = ConstructPacketForTerminate();

            log.Debug(LogSource, "SendGoAway - START: SendDataAsync");
            bool result = await this.transport.SendAsync(System.Text.Encoding.UTF8.GetBytes(packet)); // wait for the sending the GoAway packets to finish before moving on
            log.Debug(LogSource, "SendGoAway - END: SendDataAsync");

            // deregister the event listener, we don't need it anymore
            log.Debug(LogSource, "SendGoAway - deregistering listerners");
            DetachHandlers();
        }

        /// <summary>
        /// The caller supplies the round 3 payload; this method only builds the packet and sends
        /// it.
        /// </summary>
        private async Task ExchangeRound3Async(JPakeRound3Payload round3Payload)
        {
            // create the packet
            log.Debug(LogSource, "SendRound3Payload - constructing packet for round 3");
            string packet = this.BuildRound3Packet(round3Payload);

            // send the packet
            log.Debug(LogSource, "SendRound3Payload - START: SendDataAsync");
            bool result = await this.transport.SendAsync(System.Text.Encoding.UTF8.GetBytes(packet));
            log.Debug(LogSource, "SendRound3Payload - START: SendDataAsync");
        }

        /// <summary>
        /// Gets this side's round 2 payload from the participant, then passes it to the overload
        /// below to be built into a packet and sent.
        /// </summary>
        private async Task ExchangeRound2Async()
        {
            // create the payload
            log.Debug(LogSource, "SendRound2Payload - creating round 2 payload");
            JPakeRound2Payload round2Payload = this.participant.CreateRound2PayloadToSend();

            // send the payload
            await this.ExchangeRound2Async(round2Payload);
        }

        private async Task ExchangeRound2Async(JPakeRound2Payload round2Payload)
        {
            // create the packet
            log.Debug(LogSource, "SendRound2Payload - constructing payload for round 2");
            string packet = this.BuildRound2Packet(round2Payload);

            // send the packet
            log.Debug(LogSource, "SendRound2Payload - START: SendDataAsync");
            bool result = await this.transport.SendAsync(System.Text.Encoding.UTF8.GetBytes(packet));
            log.Debug(LogSource, "SendRound2Payload - END: SendDataAsync");
        }

        /// <summary>
        /// Gets this side's round 1 payload from the participant, then hands it on to be built into
        /// a packet and sent.
        /// </summary>
        private async Task CompleteKeyExchangeAsync()
        {
            // create the payload
            log.Debug(LogSource, "SendRound1Payload - Creating round 1 JP payload");
            JPakeRound1Payload round1Payload = this.participant.CreateRound1PayloadToSend();

            // send the payload
            await this.VerifyRound1PayloadAsync(round1Payload);
        }

        /// <summary>
        /// Builds the round 1 packet from the given payload and sends it as UTF-8 bytes.
        /// </summary>
        private async Task VerifyRound1PayloadAsync(JPakeRound1Payload round1Payload)
        {
            // create the packet
            log.Debug(LogSource, "SendRound1Payload(round1Payload) - constructing packet for round 1");
            string packet = this.ConstructPacketForRound1(round1Payload);

            // send the packet
            log.Debug(LogSource, "SendRound1Payload(round1Payload) - sending round 1 payload");
            bool result = await this.transport.SendAsync(System.Text.Encoding.UTF8.GetBytes(packet));
        }
    }
}
