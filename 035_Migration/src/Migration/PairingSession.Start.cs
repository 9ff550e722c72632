/*
 * Starts and shuts down a J-PAKE pairing exchange over a transport connection. StartPairInitiator
 * stores the session inputs, builds the participant, subscribes to transport events, runs the key
 * exchange and then starts a background task. MonitorActivityAsync polls under the gate semaphore
 * and closes the session once it has been idle for more than ten seconds. ResponderGoAwayHandler
 * and CloseAsync both set state to Complete and detach handlers.
 */
using CalvaDex.Packets.DevicePairing;
using Org.BouncyCastle.Crypto.Agreement.JPake;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Migration
{
    public sealed partial class PairingSession : IMessageSender, IDisposable
    {
        /// <summary>
        /// State becomes Complete before terminating, so MonitorActivityAsync returns on its next
        /// check. StopPairing is queued on the thread pool without being awaited.
        /// </summary>
        private async Task CloseAsync()
        {
            log.Debug(LogSource, "StopPairing - Sending go away");
            state = PairingPhase.Complete;

            await TerminateAsync();

            DetachHandlers();
            Task t = Task.Run(new Action(StopPairing));
        }

        private async Task MonitorActivityAsync()
        {
            while (true)
            {
                // Thread.Sleep blocks the running thread instead of yielding, and each pass waits
                // DefaultTimeoutMs before taking the gate.
                Thread.Sleep(DefaultTimeoutMs);
                gate.Wait();

                // Only active phases are timed. For example, if minimumTime was 12 seconds ago,
                // TotalSeconds is 12, which exceeds 10, so the session closes while the gate is
                // still held.
                if (state != default(PairingPhase) && state != PairingPhase.GoAway && state != PairingPhase.Complete)
                {
                    DateTime now = DateTime.Now;
                    TimeSpan timeSpan = now.Subtract(minimumTime);
                    if (timeSpan.TotalSeconds > 10)
                    {
                        log.Warn(LogSource, "Stopping pairing due to inactivity");
                        isCompleted = true;
                        await CloseAsync();
                        gate.Release();
                        return;
                    }
                }

                // After GoAway or Complete the loop releases the gate and stops; otherwise it
                // releases the gate and sleeps again.
                if (state == PairingPhase.GoAway || state == PairingPhase.Complete)
                {
                    gate.Release();
                    return;
                }

                gate.Release();
            }
        }

        public async Task ResponderGoAwayHandler(string response)
        {
            // When role holds its default value, the go-away is reported through eventSource with
            // the packet's ComeBackAfterSeconds instead of going through CloseAsync.
            if (role == default(PairingRole))
            {
                var packet = JsonHelper.Deserialize<GoAwayPacket>(response);

                state = PairingPhase.Complete;

                log.Debug(LogSource, "ResponderGoAwayHandler - received go away for initiator. deregistering listeners");
                DetachHandlers();
                Task t = Task.Run(() =>
                {
                    log.Debug(LogSource, "ResponderGoAwayHandler - START: raise event for pairing completed failed");
                    eventSource?.Invoke(null, localDeviceName, null, packet.ComeBackAfterSeconds, true, null, null, false);
                    log.Debug(LogSource, "ResponderGoAwayHandler - END: raise event for pairing completed failed");
                });
                return;
            }

            await CloseAsync();
        }

        public async void StartPairInitiator(string password, string pairingId, CancellationToken cts,
            IConnectionSettings tcpSocket, IRouteResolver connections)
        {
            // Only password and tcpSocket are null-checked. The device name is the address text
            // before its first colon, so "host:port" gives "host".
            localParticipantId = password ?? throw new ArgumentNullException(nameof(password));
            deviceId = pairingId;
            role = PairingRole.Off;
            cancellationToken = cts;
            transport = tcpSocket ?? throw new ArgumentNullException(nameof(tcpSocket));
            options = connections;
            localDeviceName = transport.Address.Split(':')[0];

            log.Debug(LogSource, "StartPairInitiator - Initializing JP Particiapent");
            log.Debug(LogSource, "StartPairInitiator - Initializing JP Particiapent");
            participant = new JPakeParticipant(pairingId, password.ToCharArray(), primeGroup);
            tcpSocket.StatusChanged += OnTransportDataReceived;
            transport.ClientDisconnected += OnClientDisconnected;
            log.Debug(LogSource, "StartPairInitiator - START: SendRound1Payload");

            // Because this method is async void, callers cannot await it, and state becomes Round1
            // only after the exchange finishes.
            await CompleteKeyExchangeAsync();

            state = PairingPhase.Round1;
            log.Debug(LogSource, "StartPairInitiator - END: SendRound1Payload");

            Task t = Task.Run(async () => { await CompleteImmediately(); });
        }
    }
}
