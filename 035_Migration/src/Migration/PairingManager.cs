/*
 * Runs one device pairing round at a time, in one of two roles. As initiator, entered through
 * Cancel, it discovers devices, asks the UI for a code through VerificationCodeRequested, and
 * starts a session per device once SetPriority supplies the code. As responder, entered through
 * Start, it generates a code, publishes it through VerificationCodeGenerated, and starts a
 * responder session per discovered device, while a watchdog pauses pairing if Stop does not renew
 * the code in time. Each session reports back through PairingStrategy_PairingCompleted: success
 * builds a SecureNetworkTransport and raises PairingFinished with it, and failure records attempts
 * and backoff, then retries or raises PairingFinished with a null connection. Round state lives in
 * pairingDevices and a set of flags guarded by one-slot semaphores, and InitiatorBeginStart must
 * recreate them before any handler runs.
 */
using IxviDex.Exceptions;
using PairingState = Migration.PairingDeviceState.PairingState;
using CalvaDex.Exceptions;
using CalvaDex.Packets.DevicePairing;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Migration
{
    /// <summary>
    /// Exposed only through the lazily built singleton, so every caller shares one set of round
    /// state, and a new round replaces the previous round's state.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class PairingManager : IJobRunner, IDisposable
    {
        #region Constructor

        /// <summary>
        /// Reads its limits from application configuration once, when Instance is first used. The
        /// regeneration timeout is the configured value plus pairingTimeoutDurationMs, so a
        /// configured 30000 gives 35000 ms. A value that Convert.ToInt32 cannot parse throws here,
        /// inside the Lazy factory.
        /// </summary>
        private PairingManager()
        {
            this.verificationCodeRegenerationTimeoutMs =
                Convert.ToInt32(ConfigReader.GetValue(SettingScope.Application, "VerificationCodeRegenerationTimeoutInMilliseconds", true), CultureInfo.InvariantCulture) + pairingTimeoutDurationMs;
            this.maximumBackoffDurationInSeconds =
                Convert.ToInt32(ConfigReader.GetValue(SettingScope.Application, "MaximumBackoffDurationInSeconds", true), CultureInfo.InvariantCulture);
            // Passed to codeGenerator.NextUnsignedInt each time a code is generated.
            this.maximumPairingCodeRandomNumbers = 6;
        }
        #endregion

        #region Singleton
        private static readonly ILogger log = LogManager.Instance.GetLogger(StringHolder.Text);

        private static readonly Type logSourceType = typeof(PairingManager);

        /// <summary>
        /// Lazy&lt;T&gt; with the default thread-safety mode builds the instance once, even under
        /// concurrent first access, and it caches an exception thrown by the constructor.
        /// </summary>
        private static readonly Lazy<PairingManager> singletonInstance =
            new Lazy<PairingManager>(() => new PairingManager());

        /// <summary>
        /// Gets an instance of PairingManager singleton
        /// </summary>
        public static PairingManager Instance => singletonInstance.Value;
        #endregion

        #region Events
        /// <summary>
        /// Event fired when new pairing code is generated
        /// </summary>
        public event CodeCallback VerificationCodeGenerated;

        /// <summary>
        /// Event fired pairing code requested for a device
        /// </summary>
        public event VoidHandler VerificationCodeRequested;

        /// <summary>
        /// Event fired when pairing completes or fails
        /// </summary>
        public event AuthFailureHandler PairingFinished;

        /// <summary>
        /// Event fired when pairing is paused because the pairing code was not regenerated in time
        /// </summary>
        public event SimpleCallback Progressed;

        /// <summary>
        /// Event fired when no device found during discovery
        /// </summary>
        public event StatusChangedHandler NoDeviceFound;

        /// <summary>
        /// Event fired when the secure session with the paired device is being started
        /// </summary>
        public event NotifyCallback TransportCreated;

        #endregion

        #region Fields

        /// <summary>
        /// Timeout to be added to VerificationCodeRegenerationTimeoutInMilliseconds
        /// </summary>
        private const int pairingTimeoutDurationMs = 5000;

        /// <summary>
        /// Messages of the CalvaDexException instances thrown by Cancel, Start and SetPriority; the
        /// original exception is kept as the inner exception where there is one.
        /// </summary>
        private const string NO_INTERFACE_TO_LISTEN_ON = "Can not bind to any network interface";
        private const string DISCOVERY_PORT_INUSE = "Discovery port in use by some other application";
        private const string PAIRING_CODE_ENTRY_BLOCKED = "Pairing code entry is blocked";
        private const string PAIRING_CODE_ALREADY_ENTERED = "Pairing code already entered";

        /// <summary>
        /// Number of digits of a generated pairing code
        /// </summary>
        private readonly int maximumPairingCodeRandomNumbers;

        /// <summary>
        /// Protects the generation of the pairing code by the responder
        /// </summary>
        private SemaphoreSlim pairingCodeSemaphore;

        /// <summary>
        /// Protects starting and updating the responders of the known devices
        /// </summary>
        private SemaphoreSlim responderSemaphore;

        /// <summary>
        /// Semaphore to acquire when pairing completed. It protects one completion from
        /// happening before another one is complete.
        /// </summary>
        private SemaphoreSlim pairingCompletedSemaphore;

        /// <summary>
        /// Responder flag, read and written under pairingCodeSemaphore, so only the first discovery
        /// of a round generates a code. RaisePairingFailedEvent clears it so that the next
        /// discovery generates a fresh code.
        /// </summary>
        private bool pairingCodeGenerated;
        /// <summary>
        /// Set by RaisePairingCompletedSuccess. Once true, a second successful responder session is
        /// refused and RaisePairingFailedEvent raises nothing.
        /// </summary>
        private bool pairingCompleted;
        /// <summary>
        /// Assigned only by CreateTLSListener, which Start calls. It is handed to responder
        /// sessions and to StartSession on success.
        /// </summary>
        private IChannel tlsChannel;
        /// <summary>
        /// Last code from GeneratePairingCode. Responder retries and restarts reuse it until Stop
        /// or a new round replaces it.
        /// </summary>
        private uint latestGeneratedCode;
        /// <summary>
        /// Peer session of the responder's successful pairing.
        /// </summary>
        private IPeerSession pairedSession;
        /// <summary>
        /// Holds the pairingDevices key (the session id) of the device that last paired.
        /// OnPairingPacketReceived looks the device up with it.
        /// </summary>
        private string latestPairedHostname;
        /// <summary>
        /// Time of the last code generation. The watchdog measures the elapsed time from it and
        /// does nothing while it is null.
        /// </summary>
        private DateTime? lastCodeUpdateTimestamp;

        /// <summary>
        /// Is pairing paused because the pairing code was not regenerated within the timeout
        /// </summary>
        private bool shouldPausePairing;

        /// <summary>
        /// Recreated every round; its DeviceDiscovered event is routed to OnDeviceDiscovered.
        /// </summary>
        private DiscoveryBase deviceDiscovery;

        /// <summary>
        /// Collection for all devices that have indicated some intent to begin pairing (ie were discovered)
        /// </summary>
        private ConcurrentDictionary<string, PairingDeviceState> pairingDevices;

        /// <summary>
        /// Cancellation token source to cancel discovery
        /// </summary>
        private CancellationTokenSource discoveryCancellationTokenSource;

        /// <summary>
        /// Cancellation token source to cancel pairing
        /// </summary>
        private CancellationTokenSource pairingCancellationTokenSource;

        /// <summary>
        /// Protects the request of the pairing code by the initiator
        /// </summary>
        private SemaphoreSlim discoverySemaphore;

        /// <summary>
        /// Protects the entry of the pairing code
        /// </summary>
        private SemaphoreSlim pairingStateSemaphore;

        /// <summary>
        /// Initiator flag under discoverySemaphore, so VerificationCodeRequested is raised once per
        /// round however many devices are discovered.
        /// </summary>
        private bool pairingCodeRequested;

        /// <summary>
        /// Set under pairingStateSemaphore by SetPriority, so a second code entry in the same round
        /// throws. RaisePairingFailedEvent clears it.
        /// </summary>
        private bool pairingCodeEntered;

        /// <summary>
        /// Chooses the branch in OnDeviceDiscovered, StartPairing and
        /// PairingStrategy_PairingCompleted, and the DeviceKind reported in PairingFinished.
        /// </summary>
        private PairingRole role = PairingRole.Initiator;

        /// <summary>
        /// Highest per-device AttemptCount, as computed at the last failure, and reported in
        /// PairingFinished.
        /// </summary>
        private int attemptCount;

        /// <summary>
        /// Round-level backoff in seconds. The initiator failure path sets it from the session, and
        /// RaisePairingFailedEvent overwrites it with the largest device backoff.
        /// ResetPairingAfterBackoff waits this long.
        /// </summary>
        private long backoffSeconds;

        /// <summary>
        /// True while a backoff runs after a failure. During that time SetPriority throws instead
        /// of starting pairing.
        /// </summary>
        private bool pairingCodeEntryBlocked;

        /// <summary>
        /// Transport built on success; PairingFinished hands it to subscribers.
        /// </summary>
        private IPeerConnection peerConnection;

        /// <summary>
        /// Value returned by RequestValue when the initiator registers for pairing packets. It is
        /// passed back through SendCommand once the reply is handled or the setup fails.
        /// </summary>
        private string pairingRequestId;

        /// <summary>
        /// Timeout after which verification code will be regenerated
        /// </summary>
        private readonly int verificationCodeRegenerationTimeoutMs;

        /// <summary>
        /// Maximum duration of a backoff between pairing attempts
        /// </summary>
        private readonly int maximumBackoffDurationInSeconds;

        /// <summary>
        /// Set on the first discovery of a round, so the no-device timeout stays quiet.
        /// </summary>
        private bool pairingStarted;

        /// <summary>
        /// Ensures that a round raises at most one failure event. OnDeviceDiscovered and
        /// SetPriority clear it so that a later failure can be reported again.
        /// </summary>
        private bool pairingFailedEventRaised;

        /// <summary>
        /// Set once a success is under way, in either role. From then on RaisePairingFailedEvent
        /// raises nothing.
        /// </summary>
        private bool pairingFirstPartComplete;

        /// <summary>
        /// Serializes RaisePairingFailedEvent, which can be reached at the same time from session
        /// callbacks, disconnects and SetPriority.
        /// </summary>
        private SemaphoreSlim pairingFailedEventSemaphore;

        private bool disposed;

        /// <summary>
        /// Locate("TLS") on it yields the channel used for responder sessions and for the secure
        /// session.
        /// </summary>
        private readonly IProviderLocator transportLocator = new TcpTlsTransportFactory();

        /// <summary>
        /// Produces the numeric pairing codes; ReleaseResources disposes it.
        /// </summary>
        private readonly IvGenerator codeGenerator = new IvGenerator();

        /// <summary>
        /// Passed to every initiator session.
        /// </summary>
        private readonly IRouteResolver routeResolver = new UdpTcpTlsChannelFactory();

        #endregion

        #region Public Methods

        /// <summary>
        /// Start discovery as initiator
        /// </summary>
        /// <param name="cancellationToken">Cancellation token for discovery</param>
        public void Cancel(CancellationToken cancellationToken)
        {
            // Starts an initiator round: reset state, link cancellation, start discovery, then
            // route discoveries to OnDeviceDiscovered and arm the no-device timeout. The role is
            // set after the reset because InitiatorBeginStart does not touch it. If discovery
            // fails to start, the exception leaves before the handler is subscribed and before the
            // timeout task starts.
            InitiatorBeginStart();
            role = PairingRole.Initiator;

            // Cancelling the caller's token runs CancelPairing. If the token is already cancelled,
            // Register runs the callback at once, so discovery is then started with a token that
            // is already cancelled.
            var tokenRegistration = cancellationToken.Register(() =>
            {
                CancelPairing();
            });

            try
            {
                log.Trace(logSourceType, "Start: Discovery initiator");
                // The discovery token is the one CancelPairing cancels. The filter consults
                // IsDeviceKnown, which is true only for devices still alive in pairingDevices.
                deviceDiscovery.StartDiscoveryInitiator(
                    ConfigReader.GetInt("DiscoveryPort"),
                    ConfigReader.GetInt("DiscoveryBroadcastIntervalInMilliseconds"),
                    new HostnameFilter(IsDeviceKnown),
                    discoveryCancellationTokenSource.Token);
                log.Trace(logSourceType, "End: Discovery initiator");
            }
            catch (NoListenableInterfaceException e)
            {
                log.Error(logSourceType, "Can not start discovery. No interface to listen on.", e);
                // Translates the discovery failure into the manager's own exception type and keeps
                // the cause as the inner exception.
                throw new CalvaDexException(NO_INTERFACE_TO_LISTEN_ON, e);
            }
            catch (PortInUseException e)
            {
                log.Error(logSourceType, "Can not start discovery. Port in use", e);
                throw new CalvaDexException(DISCOVERY_PORT_INUSE, e);
            }

            // Subscribed only after StartDiscoveryInitiator returns without throwing.
            deviceDiscovery.DeviceDiscovered += new ConnectionHandler(this.OnDeviceDiscovered);
            // Fire-and-forget; it gets the caller's token so that a cancelled round raises no
            // NoDeviceFound.
            Task.Run(() => this.CancelPairingIfNoDeviceFoundBeforeTimeout(cancellationToken));
        }

        /// <summary>
        /// Shared by both roles, and it must run before any handler because the handlers
        /// dereference every object created here. It replaces the dictionary, token sources,
        /// semaphores and discovery object, and it clears every round flag, so nothing from a
        /// previous round carries over except role and the objects held by earlier tasks.
        /// </summary>
        private void InitiatorBeginStart()
        {
            pairingDevices = new ConcurrentDictionary<string, PairingDeviceState>();
            pairingFirstPartComplete = false;
            discoveryCancellationTokenSource = new CancellationTokenSource();
            pairingCancellationTokenSource = new CancellationTokenSource();
            discoverySemaphore = new SemaphoreSlim(1, 1);
            pairingStateSemaphore = new SemaphoreSlim(1, 1);
            pairingFailedEventSemaphore = new SemaphoreSlim(1, 1);
            pairingCodeRequested = false;
            pairingCodeEntered = false;
            attemptCount = 0;
            backoffSeconds = 0;
            pairingCodeEntryBlocked = false;
            shouldPausePairing = false;
            pairingStarted = false;
            pairingCodeGenerated = false;
            pairingCodeSemaphore = new SemaphoreSlim(1, 1);
            responderSemaphore = new SemaphoreSlim(1, 1);
            pairingCompletedSemaphore = new SemaphoreSlim(1, 1);
            deviceDiscovery = new DeviceDiscovery();
            // Empty key: no device has paired in this round yet.
            latestPairedHostname = "";
            pairingCompleted = false;
            // A null timestamp keeps the watchdog from pausing until a code has been generated.
            lastCodeUpdateTimestamp = null;
            pairingFailedEventRaised = false;
        }

        /// <summary>
        /// Reads the timeout on every call, then waits it out. If no device was discovered
        /// meanwhile and the caller has not cancelled, NoDeviceFound is raised. For example, a
        /// setting of 60000 raises the event 60 s after start when discovery stays silent.
        /// </summary>
        private async Task CancelPairingIfNoDeviceFoundBeforeTimeout(CancellationToken cancellationToken)
        {
            var timeout = Convert.ToInt32(ConfigReader.GetValue(SettingScope.Application, "PairingTimeoutInMilliseconds", true), CultureInfo.InvariantCulture);
            log.Trace(logSourceType, "CancelPairingIfNoDeviceFoundBeforeTimeout - timeout for cancelling device is " + timeout);
            await Task.Delay(timeout).ConfigureAwait(false);
            if (!pairingStarted)
            {
                if (!cancellationToken.IsCancellationRequested)
                {
                    RaiseNoDeviceFoundEvent();
                }
            }
        }

        private void RaiseNoDeviceFoundEvent()
        {
            // Invoked on a thread-pool task so that slow subscribers do not hold up the timeout
            // task.
            Task.Factory.StartNew(() =>
            {
                log.Trace(logSourceType, "RaiseNoDeviceFoundEvent - START: raise event for no device found");
                this.NoDeviceFound?.Invoke();
                log.Trace(logSourceType, "RaiseNoDeviceFoundEvent - END: raise event for no device found");
            });
        }

        /// <summary>
        /// Entry point for every discovery. Clearing pairingFailedEventRaised lets a failure after
        /// this discovery be reported again, and pairingStarted silences the no-device timeout.
        /// </summary>
        private void OnDeviceDiscovered(string incomingSessionId, IConnectionSettings connectionSettings, string hostname)
        {
            pairingFailedEventRaised = false;
            if (role == PairingRole.Initiator)
            {
                log.Trace(logSourceType, "DeviceDiscovery_DeviceDiscovered - at least one device found");
                pairingStarted = true;
                this.OnDeviceDiscoveredForInitiator(incomingSessionId, connectionSettings, hostname);
            }
            else if (role == PairingRole.Responder)
            {
                log.Trace(logSourceType, "DeviceDiscovery_DeviceDiscovered - at least one device found");
                pairingStarted = true;
                this.OnDeviceDiscoveredForResponder(incomingSessionId, connectionSettings, hostname);
            }
        }

        /// <summary>
        /// Responder path for a discovery: register or refresh the device, generate the round's
        /// code on first discovery, then run StartResponder over every device. While the watchdog
        /// has paused pairing, discoveries are logged and otherwise ignored until Stop resumes.
        /// </summary>
        private void OnDeviceDiscoveredForResponder(
              string incomingSessionId,
              IConnectionSettings connectionSettings,
              string hostname)
        {
            // Always null when passed to StartResponder from this path.
            DateTime? requestTimeStamp = null;
            if (!shouldPausePairing)
            {
                // A new key gets an Idle entry. A known key is reset to Idle, alive and unblocked
                // with the fresh settings, so StartResponder will start it again.
                if (!pairingDevices.ContainsKey(incomingSessionId))
                {
                    log.TraceFormat(logSourceType, "DeviceDiscovery_DeviceDiscovered - hostname {0} not known", hostname);
                    //It is OK to have multiple accesses to the dictionary
                    pairingDevices.TryAdd(incomingSessionId, new PairingDeviceState
                    {
                        State = PairingState.Idle,
                        ConnectionSettings = connectionSettings,
                        IsAlive = true,
                        Hostname = hostname
                    });
                }
                else
                {
                    log.TraceFormat(logSourceType, "DeviceDiscovery_DeviceDiscovered - hostname {0} known", hostname);
                    pairingDevices[incomingSessionId].IsAlive = true;
                    pairingDevices[incomingSessionId].IsBlocked = false;
                    pairingDevices[incomingSessionId].State = PairingState.Idle;
                    pairingDevices[incomingSessionId].ConnectionSettings = connectionSettings;
                }
                // Every discovery adds a handler on the settings object it received, so a
                // disconnect marks the device Expired and may raise the failure event.
                connectionSettings.ClientDisconnected += new ClientDisconnectedHandler(OnClientDisconnected);
                // Under the semaphore, only the first discovery generates the code and starts the
                // watchdog; concurrent discoveries see pairingCodeGenerated and reuse
                // latestGeneratedCode.
                pairingCodeSemaphore.Wait();
                if (!pairingCodeGenerated)
                {
                    log.Trace(logSourceType, "DeviceDiscovery_DeviceDiscovered - pairing code not generated yet. generating pairing code");
                    latestGeneratedCode = GeneratePairingCode();
                    // The watchdog gets the pairing token, so CancelPairing ends its loop.
                    Task.Factory.StartNew(() =>
                    {
                        this.PausePairingIfCodeNotRegeneratedWithinTimeout(pairingCancellationTokenSource.Token);
                    });
                    RaisePairingCodeGeneratedEvent(latestGeneratedCode);
                    // Set before the release, so no other discovery can generate a second code.
                    pairingCodeGenerated = true;
                    _ = pairingCodeSemaphore.Release();
                }
                else
                {
                    _ = pairingCodeSemaphore.Release();
                    log.Trace(logSourceType, "DeviceDiscovery_DeviceDiscovered - pairing code already generated");
                }
                log.Trace(logSourceType, "DeviceDiscovery_DeviceDiscovered - starting responder");
                // StartResponder starts every Idle or Expired device, not only this one, and
                // pushes the code to sessions already awaiting it.
                var code = latestGeneratedCode;
                requestTimeStamp = null;

                this.StartResponder(code, requestTimeStamp);
            }
            else
            {
                log.WarnFormat(logSourceType, "DeviceDiscovery_DeviceDiscovered - pairing is paused as UI thread is hung");
            }
        }

        /// <summary>
        /// Initiator path for a discovery: register or refresh the device, and on the first
        /// discovery of the round ask the UI for a code. Pairing itself waits for SetPriority. Only
        /// new keys get the disconnect handler here.
        /// </summary>
        private void OnDeviceDiscoveredForInitiator(
            string incomingSessionId,
            IConnectionSettings connectionSettings,
            string hostname)
        {
            if (!pairingDevices.ContainsKey(incomingSessionId))
            {
                log.TraceFormat(logSourceType, "DeviceDiscovery_DeviceDiscovered - hostname {0} not known", hostname);
                //It is OK to have multiple accesses to the dictionary
                pairingDevices.TryAdd(incomingSessionId, new PairingDeviceState
                {
                    ConnectionSettings = connectionSettings,
                    State = PairingState.Idle,
                    IsAlive = true,
                    Hostname = hostname
                });
                connectionSettings.ClientDisconnected += new ClientDisconnectedHandler(OnClientDisconnected);
                discoverySemaphore.Wait();
                if (!pairingCodeRequested)
                {
                    log.Trace(logSourceType, "DeviceDiscovery_DeviceDiscovered - Requesting for pairing code");
                    // Raised on a separate task so the discovery thread does not wait on UI
                    // handlers; the flag is set while the semaphore is still held, so a concurrent
                    // discovery does not ask again.
                    Task.Factory.StartNew(() => this.RaisePairingCodeRequestedEvent());
                    pairingCodeRequested = true;
                    _ = discoverySemaphore.Release();
                }
                else
                {
                    _ = discoverySemaphore.Release();
                }
            }
            else
            {
                log.TraceFormat(logSourceType, "DeviceDiscovery_DeviceDiscovered - hostname {0} known", hostname);
                pairingDevices[incomingSessionId].IsAlive = true;
                pairingDevices[incomingSessionId].IsBlocked = false;
                pairingDevices[incomingSessionId].ConnectionSettings = connectionSettings;
                pairingDevices[incomingSessionId].State = PairingState.Idle;
                // Only the initiator path refreshes the hostname of a known device.
                pairingDevices[incomingSessionId].Hostname = hostname;
                discoverySemaphore.Wait();
                if (!pairingCodeRequested)
                {
                    log.Trace(logSourceType, "DeviceDiscovery_DeviceDiscovered - Requesting for pairing code");
                    Task.Factory.StartNew(() => this.RaisePairingCodeRequestedEvent());
                    pairingCodeRequested = true;
                    _ = discoverySemaphore.Release();
                }
                else
                {
                    _ = discoverySemaphore.Release();
                }
            }
        }

        private void RaisePairingCodeRequestedEvent()
        {
            log.Trace(logSourceType, "DeviceDiscovery_DeviceDiscovered - START: raise pairing code requested event");
            // Invoked synchronously here; both callers wrap it in a task.
            this.VerificationCodeRequested?.Invoke();
            log.Trace(logSourceType, "DeviceDiscovery_DeviceDiscovered - END: raise pairing code requested event");
        }

        /// <summary>
        /// Marks the device as lost when its client disconnects
        /// </summary>
        private void OnClientDisconnected(string incomingSessionId)
        {
            // The device key is the part before the first colon, so "abc:5000" maps to "abc"; a
            // string without a colon is used whole. Disconnects of keys not in the dictionary are
            // ignored.
            var key = incomingSessionId.Split(':')[0];
            PairingDeviceState pairingSession;
            if (pairingDevices.TryGetValue(key, out pairingSession))
            {
                pairingDevices[key].IsAlive = false;
                pairingSession.IsAlive = false;
                // Marked Expired and not alive so that RaisePairingFailedEvent counts it as
                // inactive and IsDeviceKnown rejects it.
                pairingDevices[key].State = PairingState.Expired;
                log.TraceFormat(logSourceType, "Transport_ClientDisconnected - hostname {0} disconnected", pairingSession.Hostname);
                // This raises an event only if no other device is still Idle, AwaitingCode or
                // CodeEntered and no success is under way.
                RaisePairingFailedEvent();
            }
        }

        /// <summary>
        /// Initiator code entry: under pairingStateSemaphore it throws while a backoff blocks entry
        /// or when a code was already entered this round. Otherwise it starts a session with the
        /// code for every alive device that has no session or a pairable one. Both throw paths
        /// release the semaphore first.
        /// </summary>
        public void SetPriority(uint pairingVerificationCode)
        {
            log.Trace(logSourceType, "PairingCodeEntered - code entered");
            pairingStateSemaphore.Wait();
            if (pairingCodeEntryBlocked)
            {
                _ = pairingStateSemaphore.Release();
                throw new CalvaDexException(PAIRING_CODE_ENTRY_BLOCKED);
            }
            if (!pairingCodeEntered)
            {
                // Cleared so that a failure in the round started by this code can be reported.
                pairingFailedEventRaised = false;
                bool atLeastOnePairStarted = false;
                foreach (var key in pairingDevices.Keys)
                {
                    try
                    {
                        log.TraceFormat(logSourceType, "PairingCodeEntered - Starting pair with {0}", pairingDevices[key].Hostname);
                        // A null MessageSender means no session was ever started for the device;
                        // otherwise IsPairable decides whether it can start again.
                        if (pairingDevices[key].MessageSender == null ||
                            pairingDevices[key].MessageSender.IsPairable())
                        {
                            if (pairingDevices[key].IsAlive)
                            {
                                // The timestamp argument is used only by the responder branch of
                                // StartPairing.
                                StartPairing(key, pairingVerificationCode, pairingDevices[key].LastCodeUpdateTime);
                                // From here on the pairing session reports the outcome, so
                                // disconnects no longer go through OnClientDisconnected.
                                pairingDevices[key].ConnectionSettings.ClientDisconnected -= new ClientDisconnectedHandler(OnClientDisconnected);
                                atLeastOnePairStarted = true;
                            }
                        }
                        log.TraceFormat(logSourceType, "PairingCodeEntered - END: StartPairInitiator for {0}", pairingDevices[key].Hostname);
                    }
                    catch (KeyNotFoundException e)
                    {
                        // A device removed meanwhile, for example by CancelPairing, is skipped,
                        // and the loop goes on.
                        log.ErrorFormat(logSourceType, "PairingCodeEntered - caught key not found exception - {0}", e);
                    }
                }
                // Set even when no session started, so the code cannot be entered twice in this
                // round.
                pairingCodeEntered = true;
                _ = pairingStateSemaphore.Release();
                // Raised only after the release, because RaisePairingFailedEvent waits on
                // pairingStateSemaphore itself, and SemaphoreSlim is not reentrant.
                if (!atLeastOnePairStarted)
                {
                    log.Trace(logSourceType, "PairingCodeEntered - Pairing did not start for any device. Rairing pair failed");
                    this.RaisePairingFailedEvent();
                }
            }
            else
            {
                _ = pairingStateSemaphore.Release();
                throw new CalvaDexException(PAIRING_CODE_ALREADY_ENTERED);
            }
        }

        /// <summary>
        /// Reports true when any device entry is still alive, whatever its state. Any exception,
        /// such as a null dictionary before the first round, is logged and gives false.
        /// </summary>
        public bool AnyDevicePairingStarted()
        {
            try
            {
                var atLeastOneDeviceStartedPairing = pairingDevices.Values
                    .FirstOrDefault(deviceContext => deviceContext.IsAlive);

                if (atLeastOneDeviceStartedPairing != null)
                {
                    log.TraceFormat(logSourceType, "PairingCodeEntered - Pairing already started with {0}", atLeastOneDeviceStartedPairing.Hostname);
                    return true;
                }
            }
            catch (Exception e)
            {
                log.Error(logSourceType, "AtleastOneDeviceStartedPairing - Caught error ", e);
            }

            log.Trace(logSourceType, "PairingCodeEntered - No device started pairing");
            return false;
        }

        /// <summary>
        /// Dispatches the result of a pairing attempt to the handler of the current role
        /// </summary>
        /// <param name="peerSession">The session with the device, null when pairing failed</param>
        /// <param name="sessionId">The key of the device</param>
        /// <param name="deviceId">The identifier of the device</param>
        /// <param name="backoff">The backoff to wait before the next attempt</param>
        /// <param name="isClientAlive">Whether the client is still alive</param>
        /// <param name="lastCodeUpdateTime">The time of the last code update</param>
        /// <param name="hostname">The hostname of the device</param>
        /// <param name="isBlocked">Whether further attempts for the device are blocked</param>
        private void PairingStrategy_PairingCompleted(
            IPeerSession peerSession,
            string sessionId,
            string deviceId,
            long backoff,
            bool isClientAlive,
            DateTime? lastCodeUpdateTime,
            string hostname,
            bool isBlocked
        )
        {
            // Handler of StateChanged on every session started by StartPairing. A non-null
            // peerSession means success, and role picks the handler.
            if (role == PairingRole.Initiator)
            {
                ProcessPairingCompletedEventForInitiator(peerSession, deviceId, sessionId, backoff, isClientAlive, hostname, isBlocked);
            }
            else if (role == PairingRole.Responder)
            {
                ProcessPairingCompletedEventForResponder(peerSession, deviceId, sessionId, isClientAlive, lastCodeUpdateTime, hostname, isBlocked);
            }
        }

        /// <summary>
        /// Responder outcome handler. On success, the first session wins under
        /// pairingCompletedSemaphore: it builds the transport, records the device and raises
        /// success. Later successes are answered with GoAway. On failure, a live client is retried
        /// with growing backoff unless blocked, and a gone client is disposed and reported.
        /// </summary>
        private void ProcessPairingCompletedEventForResponder(
            IPeerSession peerSession,
            string deviceId,
            string sessionId,
            bool isClientAlive,
            DateTime? lastCodeUpdateTime,
            string hostname,
            bool isBlocked
        )
        {
            if (peerSession != null)
            {
                log.Trace(logSourceType, "Acquiring pairingCompletedSemaphore");
                // Serializes concurrent successes, so exactly one of them can take the
                // first-success branch.
                pairingCompletedSemaphore.Wait();
                if (!pairingCompleted)
                {
                    // Set before the transport is built, so failures reported in the meantime
                    // raise no failure event.
                    pairingFirstPartComplete = true;
                    log.TraceFormat(logSourceType, "PairingStrategy_PairingCompleted - pairing for {0} succeeded. Sending OK", pairingDevices[sessionId].Hostname);
                    peerConnection = new SecureNetworkTransport();
                    latestPairedHostname = sessionId;
                    // The device key is passed as the address, with AddressKind.IPAddress, over
                    // the channel created by Start.
                    peerConnection.StartSession(tlsChannel, peerSession, latestPairedHostname, AddressKind.IPAddress);
                    // Published through the static Instance so other code can reach this
                    // transport.
                    SecureNetworkTransport.Instance = (SecureNetworkTransport)peerConnection;
                    this.TransportCreated?.Invoke();
                    var welcomePacket = new PairingPacket();
                    welcomePacket.PayloadType = "Welcome";
                    // The Welcome payload is what the initiator side, in OnPairingPacketReceived,
                    // takes as success.
                    peerConnection.ShutDown(welcomePacket, false);
                    try
                    {
                        pairingDevices[sessionId].State = PairingState.CodeEntered;
                        pairingDevices[sessionId].DeviceId = deviceId;
                        // Removed before the settings are disposed, so later disconnects of this
                        // device no longer reach OnClientDisconnected.
                        pairingDevices[sessionId].ConnectionSettings.ClientDisconnected -= new ClientDisconnectedHandler(OnClientDisconnected);
                        pairingDevices[sessionId].ConnectionSettings.Dispose();
                        PairedDeviceStore.Invoke(deviceId);
                        // Sets pairingCompleted synchronously, which suppresses failure events
                        // from the devices CancelPairing is about to drop.
                        RaisePairingCompletedSuccess(hostname);
                        latestPairedHostname = sessionId;
                        pairedSession = peerSession;
                        // Removes and disposes every device not marked as paired. It runs after
                        // the state is set to CodeEntered, so this device is kept.
                        CancelPairing();
                    }
                    catch (KeyNotFoundException e)
                    {
                        log.ErrorFormat(logSourceType, "PairingCodeEntered - caught key not found exception - {0}", e);
                    }
                    // Released on the success path, and also after a KeyNotFoundException.
                    _ = pairingCompletedSemaphore.Release();
                    return;
                }
                try
                {
                    log.TraceFormat(logSourceType, "PairingStrategy_PairingCompleted - pairing for {0} failed", pairingDevices[sessionId].Hostname);
                    // Reached by a success after pairingCompleted is already true; the device is
                    // marked Expired.
                    pairingDevices[sessionId].State = PairingState.Expired;
                }
                catch (KeyNotFoundException e)
                {
                    log.ErrorFormat(logSourceType, "PairingStrategy_PairingCompleted - caught key not found exception - {0}", e);
                }
                log.Trace(logSourceType, "PairingStrategy_PairingCompleted - sending bye");
                var goAwayPacket = new PairingPacket();
                goAwayPacket.PayloadType = "GoAway";
                // Sent over peerConnection, which at this point is the transport of the first
                // successful session.
                peerConnection.ShutDown(goAwayPacket, false);
                log.Trace(logSourceType, "PairingStrategy_PairingCompleted - releasing pairingCompletedSemaphore");
                _ = pairingCompletedSemaphore.Release();
                return;
            }

            // Failure with a live client: the device is counted, possibly blocked and given a
            // backoff, then either disposed or restarted with the current code.
            if (isClientAlive)
            {
                log.TraceFormat(logSourceType, "PairingStrategy_PairingCompleted - pairing for {0} failed. Client alive. Will pair after {1}", pairingDevices[sessionId].Hostname, lastCodeUpdateTime);
                pairingDevices[sessionId].State = PairingState.Expired;
                log.Trace(logSourceType, "PairingStrategy_PairingCompleted - restarting responder");
                try
                {
                    var device = pairingDevices[sessionId];
                    device.AttemptCount = device.AttemptCount + 1;
                    pairingDevices[sessionId].IsBlocked = isBlocked;
                    // No backoff after the first failure. From the second failure on,
                    // SampleBackoff gets AttemptCount + 1 and the configured maximum: the second
                    // failure passes 3, the third passes 4.
                    if (pairingDevices[sessionId].AttemptCount > 1)
                    {
                        log.TraceFormat(logSourceType, "Generating next back off. Failed attempts {0}", pairingDevices[sessionId].AttemptCount);
                        pairingDevices[sessionId].BackoffSeconds = RandomSampler.SampleBackoff(pairingDevices[sessionId].AttemptCount + 1, (long)maximumBackoffDurationInSeconds);
                        log.TraceFormat(logSourceType, "Generating next back off. Next back off {0}", pairingDevices[sessionId].BackoffSeconds);
                    }
                    // Stored on the device; SetPriority passes it on in the initiator role.
                    pairingDevices[sessionId].LastCodeUpdateTime = lastCodeUpdateTime;
                    if (isBlocked)
                    {
                        DisposeDevice(sessionId);
                        RaisePairingFailedEvent();
                    }
                    else
                    {
                        // Reuses latestGeneratedCode. StartResponder restarts every Idle or
                        // Expired device, including this one, which was just marked Expired.
                        StartResponder(latestGeneratedCode, lastCodeUpdateTime);
                    }
                }
                catch (KeyNotFoundException e)
                {
                    log.ErrorFormat(logSourceType, "PairingCodeEntered - caught key not found exception - {0}", e);
                }
            }
            else
            {
                // Failure with the client gone: the device is disposed and left Expired, so the
                // failure check sees it as inactive.
                pairingDevices[sessionId].IsBlocked = isBlocked;
                DisposeDevice(sessionId);
                RaisePairingFailedEvent();
            }
        }

        /// <summary>
        /// Initiator outcome handler. On success it records the session on the device, builds the
        /// transport, registers OnPairingPacketReceived for "DevicePairing" packets and starts the
        /// secure session; success is only declared when the Welcome reply arrives. On failure it
        /// records backoff and attempts, disposes dead or blocked devices, and asks
        /// RaisePairingFailedEvent to report.
        /// </summary>
        private void ProcessPairingCompletedEventForInitiator(
            IPeerSession peerSession,
            string deviceId,
            string sessionId,
            long backoff,
            bool isClientAlive,
            string hostname,
            bool isBlocked
        )
        {
            PairingDeviceState device;
            // Tracks whether the transport exists, so the catch block knows whether to undo the
            // registration and dispose it.
            bool connectionCreated = false;
            if (peerSession != null)
            {
                log.TraceFormat(logSourceType, "PairingStrategy_PairingCompleted - starting TLS listener");
                try
                {
                    pairingDevices[sessionId].PeerSession = peerSession;
                    pairingDevices[sessionId].DeviceId = deviceId;
                    pairingDevices[sessionId].RemoteHostname = hostname;
                    PairedDeviceStore.Invoke(deviceId);
                    latestPairedHostname = sessionId;
                    peerConnection = new SecureNetworkTransport();
                    connectionCreated = true;
                    SecureNetworkTransport.Instance = (SecureNetworkTransport)peerConnection;
                    this.TransportCreated?.Invoke();
                    // The returned id is kept so that OnPairingPacketReceived, or the catch block,
                    // can pass it back through SendCommand.
                    pairingRequestId = peerConnection.RequestValue("DevicePairing", new MigrationCallback(OnPairingPacketReceived));
                    peerConnection.StartSession(tlsChannel, peerSession, latestPairedHostname, AddressKind.IPAddress);
                }
                catch (KeyNotFoundException e)
                {
                    log.ErrorFormat(logSourceType, "ProcessPairingCompletedEventForInitiator - caught key not found exception {0}", e);
                    RaisePairingFailedEvent();
                    // Undone only when the transport was created before the lookup failed.
                    if (connectionCreated)
                    {
                        peerConnection.SendCommand(pairingRequestId);
                        peerConnection.Dispose();
                    }
                }
            }
            else
            {
                if (isClientAlive)
                {
                    log.TraceFormat(logSourceType, "PairingStrategy_PairingCompleted - Pairing failed for {0} is alive", pairingDevices[sessionId].Hostname);
                    if (pairingDevices.TryGetValue(sessionId, out device))
                    {
                        device.State = PairingState.Expired;
                        device.BackoffSeconds = backoff;
                        device.AttemptCount = device.AttemptCount + 1;
                        device.IsBlocked = isBlocked;
                        // The round-level value is later overwritten with the largest device
                        // backoff when RaisePairingFailedEvent raises its event.
                        backoffSeconds = backoff;
                        if (isBlocked)
                        {
                            DisposeDevice(sessionId);
                        }
                    }
                }
                else
                {
                    DisposeDevice(sessionId);
                }
                // Called in every failure branch; it raises only if no device is still Idle,
                // AwaitingCode or CodeEntered.
                RaisePairingFailedEvent();
            }
        }

        /// <summary>
        /// Reply handler of the initiator's secure session. Success requires a
        /// DevicePairing/PairingPacket with a Welcome payload and the paired device still in the
        /// dictionary. Any other packet disposes the device and reports failure. A Welcome for a
        /// device that is gone only cancels the round.
        /// </summary>
        private void OnPairingPacketReceived(PacketBase packet)
        {
            PairingDeviceState device;
            if (packet.Module == "DevicePairing" && packet.Command == "PairingPacket")
            {
                log.TraceFormat(logSourceType, "NetworkTransport_DataReceived - Pairing success for {0}", latestPairedHostname);
                if (((PairingPacket)packet).PayloadType == "Welcome")
                {
                    if (pairingDevices.TryGetValue(latestPairedHostname, out device))
                    {
                        // Set before CancelPairing. Marking the device CodeEntered keeps it in the
                        // dictionary, so the RemoteHostname lookup after the cancel still finds
                        // it.
                        pairingFirstPartComplete = true;
                        device.State = PairingState.CodeEntered;
                        device.ConnectionSettings.Dispose();
                        CancelPairing();
                        RaisePairingCompletedSuccess(pairingDevices[latestPairedHostname].RemoteHostname);
                    }
                    else
                    {
                        log.WarnFormat(logSourceType, "NetworkTransport_DataReceived - {0} is not found", latestPairedHostname);
                        CancelPairing();
                    }
                }
                else
                {
                    DisposeDevice(latestPairedHostname);
                    RaisePairingFailedEvent();
                }
            }
            else
            {
                DisposeDevice(latestPairedHostname);
                RaisePairingFailedEvent();
            }
            // Runs on every outcome, passing back the id returned by RequestValue.
            peerConnection.SendCommand(pairingRequestId);
        }

        /// <summary>
        /// Pairs again after a reconnect (025: Init with IsReconnect): the initiator's discovery
        /// starts again; the device id is logged.
        /// </summary>
        public void ResumePairWithDevice(string deviceUid)
        {
            // With CancellationToken.None, only CancelPairing from within the round can stop it,
            // and NoDeviceFound can still fire after the timeout.
            log.Info(logSourceType, "ResumePairWithDevice " + deviceUid);
            Cancel(CancellationToken.None);
        }

        /// <summary>
        /// Start the responder so it can send discovery packets until a pairing code is received
        /// </summary>
        public void Start(CancellationToken cancellationToken)
        {
            // Starts a responder round. Unlike Cancel, it subscribes to discoveries and creates
            // the TLS channel before discovery starts, so the first discovery already has a
            // channel for StartPairResponder. The timeout task starts before
            // StartDiscoveryResponder, so it runs even when starting discovery throws.
            InitiatorBeginStart();
            role = PairingRole.Responder;
            deviceDiscovery.DeviceDiscovered += new ConnectionHandler(this.OnDeviceDiscovered);

            // As in Cancel: an already cancelled token runs CancelPairing at once.
            var tokenRegistration = cancellationToken.Register(() =>
            {
                CancelPairing();
            });

            CreateTLSListener();

            log.Trace(logSourceType, "StartDiscoveryResponder - START: StartDiscoveryResponder");
            Task.Run(() => this.CancelPairingIfNoDeviceFoundBeforeTimeout(cancellationToken));
            try
            {
                this.deviceDiscovery.StartDiscoveryResponder(
                    ConfigReader.GetInt("DiscoveryPort"),
                    new HostnameFilter(IsDeviceKnown),
                    discoveryCancellationTokenSource.Token
                );
            }
            catch (NoListenableInterfaceException e)
            {
                log.Error(logSourceType, "Can not start discovery. No interface to listen on.", e);
                throw new CalvaDexException(NO_INTERFACE_TO_LISTEN_ON, e);
            }
            catch (PortInUseException e)
            {
                log.Error(logSourceType, "Can not start discovery. Port in use", e);
                throw new CalvaDexException(DISCOVERY_PORT_INUSE, e);
            }
            log.Trace(logSourceType, "StartDiscoveryResponder - END: StartDiscoveryResponder");
        }

        /// <summary>
        /// The cast throws InvalidCastException if the located provider is not an IChannel.
        /// </summary>
        private void CreateTLSListener()
        {
            this.tlsChannel = (IChannel)transportLocator.Locate("TLS");
        }

        /// <summary>
        /// The code is captured by the closure, so each event carries the code it was raised for
        /// even if a newer one is generated meanwhile.
        /// </summary>
        private void RaisePairingCodeGeneratedEvent(uint pairingCode)
        {
            Task.Factory.StartNew(() =>
            {
                log.Trace(logSourceType, "DeviceDiscovery_DeviceDiscovered - START: raise event for pairing code generated");
                this.VerificationCodeGenerated?.Invoke(pairingCode);
                log.Trace(logSourceType, "DeviceDiscovery_DeviceDiscovered - END: raise event for pairing code generated");
            });
        }

        /// <summary>
        /// Responder watchdog: once per timeout period it checks how old the current code is, and
        /// if the code is at least as old as the timeout while devices exist, it pauses all
        /// awaiting sessions and raises Progressed. Example with 35000 ms: a code made at 0 s is
        /// checked at about 0 s, then at about 35 s, where it pauses unless Stop renewed the
        /// timestamp in between. Cancellation is seen only between sleeps.
        /// </summary>
        private void PausePairingIfCodeNotRegeneratedWithinTimeout(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                double elapsedMilliseconds = lastCodeUpdateTimestamp.HasValue
                    ? DateTime.Now.Subtract(lastCodeUpdateTimestamp.Value).TotalMilliseconds
                    : 0;
                if (!shouldPausePairing)
                {
                    // Generating a new code resets lastCodeUpdateTimestamp, which is how Stop
                    // keeps pairing from pausing.
                    if (lastCodeUpdateTimestamp.HasValue && elapsedMilliseconds >= verificationCodeRegenerationTimeoutMs)
                    {
                        if (pairingDevices.Count != 0)
                        {
                            log.WarnFormat(logSourceType, "PausePairingIfCodeNotRegeneratedWithinTimeout - pairing is paused as UI thread is hung");
                            // Set before the sessions are paused; StartResponder and new
                            // discoveries check it and do nothing while it is true.
                            shouldPausePairing = true;
                            UpdateResponderStatus(true);
                            Task.Factory.StartNew(() => this.Progressed?.Invoke());
                        }
                    }
                }
                Thread.Sleep(verificationCodeRegenerationTimeoutMs);
                // The loop also ends once the dictionary is empty, as after
                // RaisePairingFailedEvent clears it.
                if (pairingDevices.Count == 0)
                {
                    log.TraceFormat(logSourceType, "PausePairingIfCodeNotRegeneratedWithinTimeout - breaking out of loop as all devices lost");
                    return;
                }
            }
        }

        /// <summary>
        /// Returns a new code and stamps the local time, which the watchdog measures against.
        /// </summary>
        private uint GeneratePairingCode()
        {
            log.Trace(logSourceType, "GeneratePairingCode - START: NextUnsignedInt");
            uint code = codeGenerator.NextUnsignedInt(maximumPairingCodeRandomNumbers);
            lastCodeUpdateTimestamp = DateTime.Now;
            log.Trace(logSourceType, "GeneratePairingCode - END: NextUnsignedInt");
            return code;
        }

        /// <summary>
        /// Under responderSemaphore, it starts sessions for Idle or Expired devices whose sender is
        /// absent or pairable. It pushes the code as a decimal string through TrySetPassword to
        /// sessions in AwaitingCode, for example 42 becomes "42". It leaves CodeEntered devices
        /// alone and does nothing while pairing is paused.
        /// </summary>
        private void StartResponder(uint code, DateTime? requestTimeStamp = null)
        {
            responderSemaphore.Wait();
            if (!shouldPausePairing)
            {
                foreach (var key in pairingDevices.Keys)
                {
                    try
                    {
                        if (pairingDevices[key].State == PairingState.Idle
                            || pairingDevices[key].State == PairingState.Expired)
                        {
                            log.TraceFormat(logSourceType, "StartResponder - START: processing {0}", pairingDevices[key].Hostname);
                            if (pairingDevices[key].MessageSender == null ||
                                pairingDevices[key].MessageSender.IsPairable())
                            {
                                StartPairing(key, code, requestTimeStamp);
                            }
                            log.TraceFormat(logSourceType, "StartResponder - END: processing {0}", pairingDevices[key].Hostname);
                        }
                        else if (pairingDevices[key].State == PairingState.AwaitingCode)
                        {
                            // MessageSender is non-null here because StartPairing assigns it
                            // before the state becomes AwaitingCode.
                            if (pairingDevices[key].MessageSender.TrySetPassword(code.ToString()))
                            {
                                log.Trace(logSourceType, "StartResponder - updated code for hostname " + pairingDevices[key].Hostname);
                            }
                            else
                            {
                                log.Trace(logSourceType, "StartResponder - could not udpate code for hostname " + pairingDevices[key].Hostname);
                            }
                        }
                    }
                    catch (KeyNotFoundException e)
                    {
                        log.ErrorFormat(logSourceType, "StartResponder - caught key not found exception - {0}", e);
                    }
                }
            }
            _ = responderSemaphore.Release();
        }

        /// <summary>
        /// Start pairing with a device, as initiator or as responder
        /// </summary>
        private void StartPairing(string sessionId, uint code, DateTime? lastCodeModificationTime)
        {
            string pairingSessionId = Guid.NewGuid().ToString();
            IMessageSender messageSender = new PairingSession();
            pairingDevices[sessionId].MessageSender = messageSender;
            // Subscribed before the session starts, so an outcome reported during start-up is not
            // lost.
            messageSender.StateChanged += new PairingRequestHandler(PairingStrategy_PairingCompleted);
            try
            {
                if (role == PairingRole.Initiator)
                {
                    messageSender.StartPairInitiator(
                        code.ToString(),
                        pairingSessionId,
                        pairingCancellationTokenSource.Token,
                        pairingDevices[sessionId].ConnectionSettings,
                        routeResolver);
                }
                else if (role == PairingRole.Responder)
                {
                    messageSender.StartPairResponder(
                        code.ToString(),
                        pairingSessionId,
                        pairingDevices[sessionId].ConnectionSettings,
                        pairingCancellationTokenSource.Token,
                        tlsChannel,
                        pairingDevices[sessionId].BackoffSeconds,
                        lastCodeModificationTime);
                }
            }
            catch (AlreadyListeningException e)
            {
                // Logged only; the device is still marked AwaitingCode below.
                log.Error(logSourceType, "StartResponder - Caught AlreadyListeningException", e);
            }

            try
            {
                // AwaitingCode is what StartResponder pushes new codes to and
                // UpdateResponderStatus pauses or resumes.
                pairingDevices[sessionId].State = PairingState.AwaitingCode;
            }
            catch (KeyNotFoundException e)
            {
                log.ErrorFormat(logSourceType, "StartResponder - caught key not found exception - {0}", e);
            }
        }

        /// <summary>
        /// Update device status in the list after pause and resume of pairing
        /// </summary>
        /// <param name="pause">Whether to pause or resume the devices</param>
        private void UpdateResponderStatus(bool pause)
        {
            responderSemaphore.Wait();
            foreach (var key in pairingDevices.Keys)
            {
                try
                {
                    if (pairingDevices[key].State == PairingState.AwaitingCode)
                    {
                        if (pause)
                        {
                            if (pairingDevices[key].MessageSender.TryPause())
                            {
                                log.Trace(logSourceType, "StartResponder - updated code for hostname " + pairingDevices[key].Hostname);
                            }
                            else
                            {
                                log.Trace(logSourceType, "StartResponder - could not udpate code for hostname " + pairingDevices[key].Hostname);
                            }
                        }
                        else if (pairingDevices[key].MessageSender.TryResume())
                        {
                            log.Trace(logSourceType, "StartResponder - updated code for hostname " + pairingDevices[key].Hostname);
                        }
                        else
                        {
                            log.Trace(logSourceType, "StartResponder - could not udpate code for hostname " + pairingDevices[key].Hostname);
                        }
                    }
                }
                catch (KeyNotFoundException e)
                {
                    log.ErrorFormat(logSourceType, "UpdateResponderStatus - caught key not found exception - {0}", e);
                }
            }
            _ = responderSemaphore.Release();
        }

        /// <summary>
        /// Whether the device is known
        /// </summary>
        /// <param name="hostName">Name of the device</param>
        /// <returns>Whether the device is known</returns>
        private bool IsDeviceKnown(string hostName)
        {
            // True only for entries that are still alive; a device after a disconnect or
            // DisposeDevice is reported as unknown.
            var isDeviceKnown = pairingDevices.ContainsKey(hostName) && pairingDevices[hostName].IsAlive;

            if (isDeviceKnown)
            {
                log.TraceFormat(logSourceType, "IsDeviceKnown - {0} -> {1}", hostName, isDeviceKnown);
            }
            else
            {
                log.DebugFormat(logSourceType, "IsDeviceKnown - {0} -> {1}", hostName, isDeviceKnown);
            }
            return isDeviceKnown;
        }

        /// <summary>
        /// Cancel the pairing
        /// </summary>
        private void CancelPairing()
        {
            log.Trace(logSourceType, "CancelPairing - cancelling discoveryCancellationTokenSource");
            discoveryCancellationTokenSource.Cancel();
            log.Trace(logSourceType, "CancelPairing - cancelling pairingCancellationTokenSource");
            pairingCancellationTokenSource.Cancel();

            PairingDeviceState removedSession;
            foreach (var key in pairingDevices.Keys)
            {
                try
                {
                    if (pairingDevices[key].State != PairingState.CodeEntered)
                    {
                        if (pairingDevices[key].IsAlive)
                        {
                            log.TraceFormat(logSourceType, "CancelPairing - disposing {0}", pairingDevices[key].Hostname);
                            pairingDevices[key].ConnectionSettings.Dispose();
                            pairingDevices[key].PeerSession?.Dispose();
                        }
                        else
                        {
                            log.TraceFormat(logSourceType, "CancelPairing - not disposing {0}", pairingDevices[key].Hostname);
                        }
                        pairingDevices.TryRemove(key, out removedSession);
                    }
                }
                catch (KeyNotFoundException e)
                {
                    log.ErrorFormat(logSourceType, "CancelPairing - caught key not found exception - {0}", e);
                }
            }

            log.TraceFormat(logSourceType, "CancelPairing - complete");
        }

        /// <summary>
        /// Regenerate pairing authentication code
        /// </summary>
        public void Stop()
        {
            // The flag is cleared before resuming, because the StartResponder call at the end does
            // nothing while it is set.
            if (shouldPausePairing)
            {
                shouldPausePairing = false;

                UpdateResponderStatus(false);
            }

            log.Trace(logSourceType, "RegeneratePairingCode - regenerating pairing code");
            // Generating resets the watchdog timestamp, and the new code is pushed to awaiting
            // sessions and used for restarts.
            latestGeneratedCode = GeneratePairingCode();

            log.Trace(logSourceType, "RegeneratePairingCode - raising pairing code generated event");
            RaisePairingCodeGeneratedEvent(latestGeneratedCode);

            log.Trace(logSourceType, "RegeneratePairingCode - starting responder");
            var code = latestGeneratedCode;
            DateTime? requestTimeStamp = null;
            this.StartResponder(code, requestTimeStamp);
        }

        /// <summary>
        /// Disposes the device's settings and peer session and marks it dead and Expired, but keeps
        /// the entry. IsDeviceKnown then rejects it, the failure check counts it as inactive, and
        /// CancelPairing later removes it without disposing again.
        /// </summary>
        private void DisposeDevice(string sessionId)
        {
            try
            {
                log.TraceFormat(logSourceType, "PairingStrategy_PairingCompleted - pairing for {0} failed. Client not alive. Calling dispose", sessionId);
                pairingDevices[sessionId].ConnectionSettings.Dispose();
                if (pairingDevices[sessionId].PeerSession != null)
                {
                    pairingDevices[sessionId].PeerSession.Dispose();
                }
                pairingDevices[sessionId].IsAlive = false;
                pairingDevices[sessionId].State = PairingState.Expired;
            }
            catch (KeyNotFoundException e)
            {
                log.Error(logSourceType, "PairingStrategy_PairingCompleted - caught KeyNotFoundException", e);
            }
        }

        private void RaisePairingCompletedSuccess(string hostname)
        {
            // Set synchronously, before the event task runs, so concurrent failure reports already
            // see it.
            pairingCompleted = true;
            Task.Factory.StartNew(() =>
            {
                log.Trace(logSourceType, "PairingStrategy_PairingCompleted - START: raising event for pairing completed success");
                // The task reads peerConnection, attemptCount, backoffSeconds and role when it
                // runs, not when it is queued. Initiator success is reported as IMPORT and
                // responder success as EXPORT.
                this.PairingFinished?.Invoke(
                    peerConnection,
                    attemptCount,
                    backoffSeconds,
                    role == PairingRole.Initiator ? DeviceKind.IMPORT : DeviceKind.EXPORT,
                    false,
                    hostname);
                log.Trace(logSourceType, "PairingStrategy_PairingCompleted - END: raising event for pairing completed success");
            });
        }

        /// <summary>
        /// Raises the round's failure event at most once, and only when no device is still active
        /// and no success is under way. When it does, it resets the round flags so that a new code
        /// can be requested, entered or generated. It blocks code entry for the largest device
        /// backoff, and clears the dictionary when no device is usable.
        /// </summary>
        private void RaisePairingFailedEvent()
        {
            log.Trace(logSourceType, "Waiting for pairingFailedEventSemaphore");
            pairingFailedEventSemaphore.Wait();
            long maximumBackoff = 0;
            try
            {
                // On an empty dictionary Max throws InvalidOperationException, which is caught:
                // maximumBackoff stays 0 and attemptCount keeps its previous value.
                maximumBackoff = pairingDevices.Values.Max(device => device.BackoffSeconds);
                attemptCount = pairingDevices.Values.Max(device => device.AttemptCount);
            }
            catch (Exception e)
            {
                log.Warn(logSourceType, "RaisePairFailedEvent - Caught: {0}", e);
            }

            // True when no device is Idle, AwaitingCode or CodeEntered, which includes the empty
            // dictionary.
            bool anyDeviceNotDiscoveredOrPairingOrPaired = !pairingDevices.Values.Any(device =>
                device.State == PairingState.Idle
                || device.State == PairingState.AwaitingCode
                || device.State == PairingState.CodeEntered);

            log.TraceFormat(
                logSourceType,
                "pairingFirstPartComplete: {0}, pairingFailedEventRaised: {1}, pairingCompleted: {2}, anyDeviceNotDiscoveredOrPairingOrPaired: {3}",
                pairingFirstPartComplete,
                pairingFailedEventRaised,
                pairingCompleted,
                anyDeviceNotDiscoveredOrPairingOrPaired);

            if ((!pairingFirstPartComplete && !pairingFailedEventRaised && !pairingCompleted) & anyDeviceNotDiscoveredOrPairingOrPaired)
            {
                pairingCompleted = false;

                discoverySemaphore.Wait();
                pairingCodeRequested = false;
                _ = discoverySemaphore.Release();

                pairingStateSemaphore.Wait();
                pairingCodeEntered = false;
                // Devices with backoffs 0, 4 and 10 give 10, so code entry stays blocked until
                // ResetPairingAfterBackoff clears it about 10 s later; with 0 nothing is blocked.
                backoffSeconds = maximumBackoff;
                if (maximumBackoff > 0)
                {
                    pairingCodeEntryBlocked = true;
                    Task.Factory.StartNew(() => this.ResetPairingAfterBackoff());
                }
                _ = pairingStateSemaphore.Release();

                pairingCodeSemaphore.Wait();
                pairingCodeGenerated = false;
                _ = pairingCodeSemaphore.Release();

                bool noDeviceAlive = false;
                // noDeviceAlive is true when every device is dead or blocked, and also for an
                // empty dictionary. Clearing the entries also ends the watchdog loop at its next
                // check.
                if (pairingDevices.Values.All(device => !device.IsAlive || device.IsBlocked)
                    || pairingDevices.Values.Count == 0)
                {
                    noDeviceAlive = true;
                    pairingDevices.Clear();
                    shouldPausePairing = false;
                    log.Trace(logSourceType, "No device is alive");
                }

                // Marked before the event goes out: a code entered on hearing it starts the next
                // round, whose own failure must be raised again.
                pairingFailedEventRaised = true;
                Task.Factory.StartNew(() =>
                {
                    log.Trace(logSourceType, "PairingStrategy_PairingCompleted - START: raising event for pairing failed");
                    // The failure event carries no connection and an empty hostname; its fifth
                    // argument tells subscribers whether any device is left to retry.
                    this.PairingFinished?.Invoke(
                        null,
                        attemptCount,
                        backoffSeconds,
                        role == PairingRole.Initiator ? DeviceKind.IMPORT : DeviceKind.EXPORT,
                        noDeviceAlive,
                        "");
                    log.Trace(logSourceType, "PairingStrategy_PairingCompleted - END: raising event for pairing failed");
                });
            }
            else if (!pairingCompleted)
            {
                // Reached when pairing has not completed but a success is under way, a failure was
                // already raised this round, or a device is still Idle, AwaitingCode or
                // CodeEntered.
                log.Warn(logSourceType, "Some device is being paired or discovered. Not raising pair failed");
            }
            else
            {
                // Reached after a completed pairing, when failures of the dropped devices are
                // ignored.
                log.Trace(logSourceType, "Pairing failed event already raised. ");
            }
            _ = pairingFailedEventSemaphore.Release();
        }

        private async void ResetPairingAfterBackoff()
        {
            // The backoff is read when the task runs and given in milliseconds, so 10 seconds
            // waits 10000 ms. Code entry is unblocked under the same semaphore that SetPriority
            // uses to check it.
            await Task.Delay((int)backoffSeconds * 1000).ConfigureAwait(false);
            pairingStateSemaphore.Wait();
            pairingCodeEntryBlocked = false;
            _ = pairingStateSemaphore.Release();
        }

        /// <summary>
        /// The first call with disposing true disposes the three semaphores held at that moment and
        /// the code generator; the disposed flag makes every later call do nothing.
        /// </summary>
        protected void ReleaseResources(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    pairingCodeSemaphore.Dispose();
                    responderSemaphore.Dispose();
                    pairingCompletedSemaphore.Dispose();
                    codeGenerator.Dispose();
                }
                disposed = true;
            }
        }

        public void Dispose()
        {
            ReleaseResources(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Set per round, to Initiator by Cancel and to Responder by Start; Initiator is also the
        /// initial value of the role field.
        /// </summary>
        private enum PairingRole
        {
            Initiator = 0,
            Responder = 1,
        }
    }
}
