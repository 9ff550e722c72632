/*
 * Handles the responder side of pairing rounds 3 and 4. The round 3 handler verifies the payload,
 * marks the round complete, moves the state to Round4 and runs the key exchange. The round 4
 * handler verifies its payload and gets three values from it: a certificate hash, the peer's clock
 * time and a file-transfer port. It then starts a file-sync listener, may align the system clock,
 * and connects a TLS peer session with retries before handing that session to BeginPairing. Both
 * handlers close the session when the role check or the verification fails.
 */
namespace Migration
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public sealed partial class PairingSession
    {
        private async Task ResponderPhase4PayloadHandlerAsync(string payload)
        {
            // Only a session whose role is Off goes on; any other role closes the session and
            // drops the payload.
            if (role != PairingRole.Off)
            {
                log.Debug(LogSource,
                    "ResponderPhase4PayloadHandler - invalid packet. Sending go away");

                await CloseAsync();
                return;
            }

            log.Debug(LogSource,
                "ResponderPhase4PayloadHandler - received phase 3 payload for initiator. verifying round 3 payload received");

            string text;
            DateTime otherPCDateTime;
            int fileTransferPort;

            // The verified text becomes the only allowed server certificate hash below; failure
            // closes the session before any listener is started.
            if (!VerifyRound4Payload(payload, out text, out otherPCDateTime, out fileTransferPort))
            {
                log.Debug(LogSource,
                    "ResponderPhase4PayloadHandler - Invalid round 3 payload. deregistering listeners");

                await CloseAsync();
                return;
            }

            log.Info(LogSource,
                "ResponderPhase4PayloadHandler - OtherPCDateTime: {0}, FileTransferPort: <#{1}#>",
                otherPCDateTime, fileTransferPort);

            // The file-sync listener starts before the clock check and before the TLS connect, so
            // it is already running even if the connect later fails.
            IpComms.startFileSynchronizationClientSendListener(fileTransferPort);

            DateTime dateTime = DateTime.Now;

            log.Info(LogSource,
                "ResponderPhase4PayloadHandler - Comparing Dates of both PC. thisPCDateTime-{0}, otherPCDateTime-{1}",
                dateTime, otherPCDateTime);

            // The difference is positive when this PC is ahead. For example, 10:00:45 here and
            // 10:00:00 on the peer gives 45 s, which is over the 30 s limit, while 20 s would skip
            // the branch.
            TimeSpan timeSpan = dateTime.Subtract(otherPCDateTime);

            if (Math.Abs(timeSpan.TotalSeconds) > 30.0)
            {
                bool dateChanged = false;

                // The clock is changed only when the compile flag is on and CanSetSystemClock
                // allows it; otherwise the mismatch is just logged.
                if (ConditionalCompilationFlags.AUTO_DATE_CHANGE_ENABLED)
                {
                    if (CanSetSystemClock())
                    {
                        log.Info(LogSource,
                            "ResponderPhase4PayloadHandler - Setting new date. thisPCDateTime-{0}, newDateTime-{1}",
                            dateTime, otherPCDateTime);
                        SetSystemClock(otherPCDateTime);
                        dateChanged = true;
                    }
                }

                if (!dateChanged)
                {
                    log.Info(LogSource,
                        "ResponderPhase4PayloadHandler - Dates did not match, not changing on this PC. thisPCDateTime-{0}, newDateTime-{1}",
                        dateTime, otherPCDateTime);
                }
            }

            log.Debug(LogSource,
                "ResponderPhase4PayloadHandler - Valid round 3 payload. deregistering listeners");

            // The whitelist is replaced with a new list holding just the verified hash, so the
            // connect accepts only that server certificate.
            IPeerSession listener = (IPeerSession)options.ResolveName("TLS");

            List<string> list = new List<string>();
            list.Add(text);
            listener.ServerCertificateHashWhiteList = list;

            int retryCount = 0;
            bool isSuccess = false;

            // This makes up to 10 attempts with a 2 s wait after each failure, about 20 s in all.
            // It also stops early once the state reaches Complete.
            do
            {
                try
                {
                    // This takes the text before the first colon of the transport address; an
                    // address without a colon is used whole.
                    string host = transport.Address.Split(new[] { ':' })[0];

                    listener.Connect(host, sessionToken, peerDeviceName, GetTlsPort(), "");

                    isSuccess = true;
                    break;
                }
                catch (Exception ex)
                {
                    log.Error(LogSource,
                        "ResponderPhase4PayloadHandler - caught TlsConnectFailedException {0}",
                        ex);

                    retryCount++;
                    await Task.Delay(2000);
                }
            }
            while (retryCount < 10 && state != PairingPhase.Complete);

            // The session closes only when every attempt failed and pairing has not already
            // completed.
            if (!isSuccess && state != PairingPhase.Complete)
            {
                await CloseAsync();
                return;
            }

            if (state != PairingPhase.Complete)
            {
                // BeginPairing takes over the connected session, and the local reference is
                // cleared afterward.
                BeginPairing(listener);
                listener = null;
            }
        }

        private async Task ResponderPhase3PayloadHandlerAsync(string payload)
        {
            if (role != PairingRole.Off)
            {
                log.Debug(LogSource,
                    "ResponderPhase3PayloadHandler - invalid packet. Sending go away");

                await CloseAsync();
                return;
            }

            log.Debug(LogSource,
                "ResponderPhase3PayloadHandler - received phase 3 payload for initiator. verifying round 3 payload received");

            if (!VerifyRound3Payload(payload))
            {
                log.Debug(LogSource,
                    "ResponderPhase3PayloadHandler - Invalid round 3 payload. deregistering listeners");

                await CloseAsync();
                return;
            }

            log.Debug(LogSource,
                "ResponderPhase3PayloadHandler - Valid round 3 payload. deregistering listeners");

            // The round flag and the Round4 state are set before RunKeyExchangeAsync runs, so the
            // key exchange already sees the new phase.
            isRoundComplete = true;
            state = PairingPhase.Round4;

            await RunKeyExchangeAsync();
        }
    }
}
