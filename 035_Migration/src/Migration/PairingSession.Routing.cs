namespace Migration
{
    using System;
    using System.Security.Principal;
    using System.Text;
    using System.Threading.Tasks;
    using CalvaDex.Packets.DevicePairing;

    /// <summary>
    /// Members of the pairing session that the other pieces call and that no piece holds, written
    /// from their callers.
    /// </summary>
    public sealed partial class PairingSession
    {
        /// <summary>
        /// A pairing message arrived: rounds 1 to 3 and go-away come as JSON, round 4 encrypted with
        /// the session key. Routes it by its PayloadType to the handler of this side.
        /// </summary>
        private void OnTransportDataReceived(byte[] data, string address)
        {
            minimumTime = DateTime.Now;
            string payload;
            PairingPacket packet;
            try
            {
                payload = Encoding.UTF8.GetString(data);
                packet = null;
                if (data.Length > 0 && data[0] == (byte)'{')
                {
                    try
                    {
                        packet = JsonHelper.Deserialize<PairingPacket>(payload);
                    }
                    catch (Newtonsoft.Json.JsonException)
                    {
                        // An encrypted message whose IV happens to start with '{'.
                    }
                }

                if (packet == null || packet.PayloadType == null)
                {
                    payload = DecryptPacket(data);
                    packet = JsonHelper.Deserialize<PairingPacket>(payload);
                }
            }
            catch (Exception ex)
            {
                log.Error(LogSource, "OnTransportDataReceived - unreadable pairing message", ex);
                var closing = CloseAsync();
                return;
            }

            log.Debug(LogSource, "OnTransportDataReceived - received " + packet.PayloadType);
            Task handler;
            switch (packet.PayloadType)
            {
                case "InitiatorPhase1Payload": handler = InitiatorPhase1PayloadHandler(payload); break;
                case "InitiatorPhase2Payload": handler = InitiatorPhase2PayloadHandler(payload); break;
                case "InitiatorPhase3Payload": handler = InitiatorPhase3PayloadHandler(payload); break;
                case "InitiatorPhase4Payload": handler = InitiatorPhase4PayloadHandler(payload); break;
                case "InitiatorGoAway": handler = InitiatorGoAwayHandler(); break;
                case "ResponderPhase1Payload": handler = OnRound1PayloadReceived(payload); break;
                case "ResponderPhase2Payload": handler = OnRound2PayloadReceived(payload); break;
                case "ResponderPhase3Payload": handler = ResponderPhase3PayloadHandlerAsync(payload); break;
                case "ResponderPhase4Payload": handler = ResponderPhase4PayloadHandlerAsync(payload); break;
                case "ResponderGoAway": handler = ResponderGoAwayHandler(payload); break;
                default:
                    log.Error(LogSource, "OnTransportDataReceived - unknown pairing message " + packet.PayloadType);
                    handler = CloseAsync();
                    break;
            }

            handler.ContinueWith(t => log.Error(LogSource, "OnTransportDataReceived - handler failed", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>The TLS connection of the control channel is up: pairing succeeded.</summary>
        private void BeginPairing(IPeerSession secureTransport)
        {
            log.Debug(LogSource, "BeginPairing - TLS connection established, raising pairing completed");
            state = PairingPhase.Complete;
            DetachHandlers();
            PairingRequestHandler handler = eventSource;
            Task.Run(() => handler?.Invoke(secureTransport, localDeviceName, deviceId, 0L, true, null, localDeviceName, false));
        }

        /// <summary>Watches the session for inactivity until it completes.</summary>
        private Task FinishAsync()
        {
            return MonitorActivityAsync();
        }

        /// <summary>Tells the other PC to stop (go-away with the back-off).</summary>
        private Task TerminateAsync()
        {
            return SendGoAway();
        }

        /// <summary>Round 4 of the responder: its certificate and TLS listener for the control channel.</summary>
        private Task ProcessPairingAsync()
        {
            return StartDiscoveryResponder();
        }

        /// <summary>The control channel's TLS port: the one the other PC announced, else this PC's setting.</summary>
        private int GetTlsPort()
        {
            return peerControlChannelPort > 0 ? peerControlChannelPort : ConfigReader.GetInt("ControlChannelPort");
        }

        /// <summary>Setting the clock (kernel32 SetSystemTime) needs Windows and an administrator.</summary>
        private static bool CanSetSystemClock()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return false;
            }

            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
