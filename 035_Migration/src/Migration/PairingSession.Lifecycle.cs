/*
 * Runs the responder side of a J-PAKE pairing session. Subscribers to StateChanged are added and
 * removed without a lock. StartPairResponder hooks the transport events, builds the participant
 * from the password and sets the phase to None. While the phase is None, TrySetPassword, TryPause
 * and TryResume can change the password or the isCancelled flag, and they take turns through the
 * gate semaphore. DetachHandlers reads transport directly, so it needs StartPairResponder to have
 * run first.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Org.BouncyCastle.Crypto.Agreement.JPake;
using IxviDex.Exceptions;

namespace Migration
{
    public sealed partial class PairingSession : IMessageSender, IDisposable
    {
        /// <summary>
        /// Delegates are immutable, so each change builds a new invocation list and publishes it
        /// with a compare-and-swap. Concurrent add and remove calls then cannot lose each other's
        /// handlers.
        /// </summary>
        public event PairingRequestHandler StateChanged
        {
            add
            {
                var current = eventSource;
                PairingRequestHandler previous;
                do
                {
                    previous = current;
                    var combined = (PairingRequestHandler)Delegate.Combine(previous, value);
                    // If another thread replaced eventSource after it was read, CompareExchange
                    // returns that newer list instead of the expected one. The loop then retries,
                    // combining against the newer list.
                    current = Interlocked.CompareExchange(ref eventSource, combined, previous);
                }
                while (current != previous);
            }
            remove
            {
                var current = eventSource;
                PairingRequestHandler previous;
                do
                {
                    previous = current;
                    // If the handler is not in the list, Remove returns the list unchanged, and
                    // the swap still succeeds.
                    var remaining = (PairingRequestHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref eventSource, remaining, previous);
                }
                while (current != previous);
            }
        }

        /// <summary>
        /// Only the None and Complete phases count as pairable; every other phase returns false.
        /// </summary>
        public bool IsPairable()
        {
            return (state == PairingPhase.Complete ||
                    state == PairingPhase.None);
        }

        /// <summary>
        /// Starts the pairing responder and its listener.
        /// <param name="password">Initial password to pair with.</param>
        /// <param name="sessionId">Session Id used as the participant id.</param>
        /// <param name="transport">Signaling transport to use.</param>
        /// <param name="cancellationToken">Token used to cancel listeners.</param>
        /// <param name="packetEncoder">Channel whose connections start the pairing.</param>
        /// <param name="testPacketDelay">Delay value kept by the session.</param>
        /// <param name="pairAfter">Optional pairing delay.</param>
        /// </summary>
        public void StartPairResponder(string password, string sessionId, IConnectionSettings transport,
            CancellationToken cancellationToken, IChannel packetEncoder, 
            long testPacketDelay, DateTime? pairAfter = null)
        {
            log.Info(LogSource, "StartPairResponder - Will pair only after {0}. Current time is {1}", pairAfter, DateTime.Now);
            // A null transport throws here, before any field or handler is touched.
            this.transport = transport ?? throw new ArgumentNullException(nameof(transport));
            this.transport.StatusChanged += OnTransportDataReceived;
            this.transport.ClientDisconnected += OnClientDisconnected;
            this.cancellationToken = cancellationToken;
            localParticipantId = password ?? throw new ArgumentNullException(nameof(password));
            deviceId = sessionId;
            role = PairingRole.On;
            this.packetEncoder = packetEncoder;
            localDeviceName = this.transport.Address.Split(':')[0];

            lastPairAttempt = pairAfter;
            backoffSeconds = testPacketDelay;

            log.Debug(LogSource, "StartPairResponder - Initializing JP Particiapent");
            // BouncyCastle's J-PAKE participant takes the session id as its participant id and the
            // password characters as the shared secret, over primeGroup.
            participant = new JPakeParticipant(sessionId, password.ToCharArray(), primeGroup);
            log.Debug(LogSource, "StartPairResponder - START: StartListener");
            try
            {
                // The returned task is not awaited, so only an exception thrown synchronously
                // reaches the catch. An existing listener is treated as success.
                this.transport.StartListenerAsync(cancellationToken, true);
            }
            catch (AlreadyListeningException)
            {
                log.Debug(LogSource, "StartPairResponder - Listener already started");
            }
            log.Debug(LogSource, "StartPairResponder - END: StartListener");

            // GetCompletedTask runs on the thread pool without being awaited. Setting the phase to
            // None afterwards enables the Try methods.
            Task.Run(() => GetCompletedTask());
            state = PairingPhase.None;
        }

        [ExcludeFromCodeCoverage]
        private void SetSystemClock(DateTime utcTime)
        {
            // Each UTC component is cast to short to fill the native structure that SetSystemTime
            // takes by reference.
            var systemTime = new NativeSystemTime
            {
                Slot1 = (short)utcTime.Year,
                Slot2 = (short)utcTime.Month,
                Slot4 = (short)utcTime.Day,
                Slot5 = (short)utcTime.Hour,
                Slot6 = (short)utcTime.Minute,
                Slot7 = (short)utcTime.Second,
                Slot8 = (short)utcTime.Millisecond
            };
            SetSystemTime(ref systemTime);
        }

        public bool TrySetPassword(string password)
        {
            // Holding the gate makes the phase check and the update one step with respect to the
            // other gated methods. The finally block releases the gate even when a null password
            // throws.
            gate.Wait();
            try
            {
                if (state == PairingPhase.None)
                {
                    localParticipantId = password ?? throw new ArgumentNullException(nameof(password));
                    // The participant is rebuilt with the stored deviceId and the new password,
                    // replacing the one made at start.
                    participant = new JPakeParticipant(deviceId, password.ToCharArray(), primeGroup);

                    return true;
                }
                return false;
            }
            finally
            {
                gate.Release();
            }
        }

        public bool TryPause()
        {
            gate.Wait();
            try
            {
                if (state == PairingPhase.None)
                {
                    // This only raises isCancelled, and only in the None phase; in any other phase
                    // it returns false and nothing changes.
                    isCancelled = true;

                    return true;
                }
                return false;
            }
            finally
            {
                gate.Release();
            }
        }

        public bool TryResume()
        {
            gate.Wait();
            try
            {
                if (state == PairingPhase.None)
                {
                    isCancelled = false;

                    return true;
                }
                return false;
            }
            finally
            {
                gate.Release();
            }
        }

        private void OnTransportConnected(IConnectionSettings socket)
        {
            // The connection is cast to IPeerSession, so a connection of any other type throws
            // InvalidCastException.
            BeginPairing((IPeerSession)socket);
        }

        private void DetachHandlers()
        {
            // packetEncoder may be null because it is stored unchecked at start; transport was
            // checked there.
            if (packetEncoder != null)
            {
                packetEncoder.StatusChanged -= OnTransportConnected;
            }
            transport.ClientDisconnected -= OnClientDisconnected;
            transport.StatusChanged -= OnTransportDataReceived;
        }

        protected void ReleaseResources(bool disposing)
        {
            // The disposed flag turns repeated calls into no-ops. Passing false skips the managed
            // ivGenerator and gate.
            if (!disposed)
            {
                if (disposing)
                {
                    ivGenerator.Dispose();
                    gate.Dispose();
                }
                disposed = true;
            }
        }

        public void Dispose()
        {
            ReleaseResources(true);
            // The resources are already released, so the finalizer call is suppressed.
            GC.SuppressFinalize(this);
        }
    }
}
