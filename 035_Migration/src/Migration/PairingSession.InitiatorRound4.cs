/*
 * Handles the initiator messages of the fourth pairing round and starts the listening side of
 * discovery. Both handlers act only when role is PairingRole.On, and close the session through
 * CloseAsync for any other role. A go-away marks the session complete, detaches handlers and runs
 * HandleInitiatorGoAway in the background. A valid round-4 payload leads to a clock check, a
 * transport status subscription, ProcessPairingAsync, recording the peer's log file name, then
 * ProcessRound4Async with the encoder's label. StartDiscoveryResponder adds an inbound firewall
 * rule, creates a certificate and binds a listener under a new cancellation source.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Migration
{
    public sealed partial class PairingSession : IMessageSender, IDisposable
    {
        private async Task InitiatorGoAwayHandler()
        {
            if (role == PairingRole.On)
            {
                // The phase is marked Complete and handlers are detached before the background
                // work starts.
                state = PairingPhase.Complete;
                log.Debug(LogSource, "InitiatorGoAwayHandler - received go away for responder. deregistering listeners");
                DetachHandlers();

                // HandleInitiatorGoAway runs on the thread pool without being awaited, so this
                // handler returns before that work finishes.
                Task.Run(() => HandleInitiatorGoAway());
            }
            else
            {
                await CloseAsync();
            }
        }

        private async Task InitiatorPhase4PayloadHandler(string text)
        {
            if (role == PairingRole.On)
            {
                log.Debug(LogSource, "InitiatorPhase4PayloadHandler - received phase 4 payload for responder. Calculating keying material");
                string serverLogFile;
                DateTime otherPcDateTime;
                int fileChannelPorts;
                // The out values are used only when verification succeeds; a failed check closes
                // the session instead.
                if (VerifyRound4Payload(text, out serverLogFile, out otherPcDateTime, out fileChannelPorts))
                {
                    log.Info(
                        LogSource,
                        "InitiatorPhase4PayloadHandler - OtherPCDateTime: {0}, FileChannelPort: {1}",
                        otherPcDateTime,
                        fileChannelPorts);

                    var thisPcDateTime = DateTime.Now;
                    log.Info(
                        LogSource,
                        "InitiatorPhase4PayloadHandler - Comparing Dates of both PC. thisPCDateTime-{0}, otherPCDateTime-{1}",
                        thisPcDateTime,
                        otherPcDateTime);
                    // Example: this PC reads 10:00:05 and the peer sent 10:00:02, so the
                    // difference is 3 seconds, its absolute value exceeds 2, and the branch runs;
                    // a difference of exactly 2 seconds does not.
                    var differenceInSec = (thisPcDateTime - otherPcDateTime).TotalSeconds;
                    if (Math.Abs(differenceInSec) > 2)
                    {
                        // The clock is set only when the compile flag is on and CanSetSystemClock
                        // agrees; otherwise the mismatch is only logged, and pairing continues
                        // either way.
                        if (ConditionalCompilationFlags.AUTO_DATE_CHANGE_ENABLED && CanSetSystemClock())
                        {
                            log.Info(
                                LogSource,
                                "InitiatorPhase4PayloadHandler - Setting new date. thisPCDateTime-{0}, newDateTime-{1}",
                                thisPcDateTime,
                                otherPcDateTime);
                            SetSystemClock(otherPcDateTime);
                        }
                        else
                        {
                            log.Info(
                                LogSource,
                                "InitiatorPhase4PayloadHandler - Dates did not match, not changing on this PC. thisPCDateTime-{0}, newDateTime-{1}",
                                thisPcDateTime,
                                otherPcDateTime);
                        }
                    }

                    // OnTransportConnected is attached before ProcessPairingAsync runs, so status
                    // changes raised after this point reach it.
                    packetEncoder.StatusChanged += new TcpSocketHandler(OnTransportConnected);

                    await ProcessPairingAsync().ConfigureAwait(false);
                    // The log file name from the verified payload is added only after
                    // ProcessPairingAsync has completed.
                    packetEncoder.Names.Add(serverLogFile);
                    log.Debug(LogSource, "InitiatorPhase4PayloadHandler - adding client certificate");
                    log.Debug(LogSource, "InitiatorPhase4PayloadHandler - sending round 4 payload");
                    // The encoder's label, read after the name was added, is what is sent as the
                    // round 4 payload.
                    await ProcessRound4Async(packetEncoder.GetLabel()).ConfigureAwait(false);
                }
                else
                {
                    log.Debug(LogSource, "InitiatorPhase4PayloadHandler - round 3 payload invalid. deregistering listeners");
                    await CloseAsync();
                }
            }
            else
            {
                log.Debug(LogSource, "InitiatorPhase4PayloadHandler - invalid packet. Sending go away");
                await CloseAsync();
            }
        }

        /// <summary>
        /// Starts a discovery as a responder: opens the firewall and binds the listener.
        /// </summary>
        public async Task StartDiscoveryResponder()
        {
            var firewallRule = new FirewallRule
            {
                Name = "Torritix Data Manager",
                ApplicationPath = "TorritixDataManager.exe",
                Description = "Torritix Data Manager inbound rule for TCP",
                Direction = "in",
                Ports = GetTlsPort().ToString(CultureInfo.InvariantCulture),
                Protocol = 6,
                Grouping = StringHolder.Text,
                RemoteAddresses = transport.Address.Split(':')[0]
            };
            FirewallOptions firewall = new FirewallManager();
            firewall.AddRule(firewallRule);

            log.Debug(LogSource, "StartDiscoveryResponder - generating certificate");

            string thumbPrint, subject;

            // The certificate is written under the DevicePairing folder and uses IPAddress.Any's
            // text and a random name ending in ".local"; its thumbprint and subject come back
            // through the out parameters.
            var certificate = timeProvider.GenerateCertificates(
                Path.Combine(
                    FolderPaths.GetDdaFolder(),
                    "DevicePairing"),
                IPAddress.Any.ToString(),
                Path.GetRandomFileName() + ".local",
                out thumbPrint,
                out subject);
            // Each call creates a new source, whose token is passed to the listener binding below.
            cancellationSource = new CancellationTokenSource();

            log.Debug(LogSource, "StartDiscoveryResponder - binding tls listener to a control channel port");
            // The method completes only once the listener binding has finished.
            await DiscoveryListeners.BindListenerAsync(
                               certificate,
                               thumbPrint,
                               packetEncoder,
                               cancellationSource.Token).ConfigureAwait(false);
        }
    }
}
