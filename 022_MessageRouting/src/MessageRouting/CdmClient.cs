/*
 * Wraps one WebSocket connection to a CDM endpoint and keeps it in step with the machine's power
 * and network state. Connect opens the socket over TLS 1.2 with a custom server certificate check.
 * Once the socket opens, an init message goes out through ConnectionStatusNotifier, and every
 * received message is audited and then handed to a MessageRouter on a pool thread. The first
 * message received while ClientSettings.Instance.CdmEnabled is null subscribes to system power and
 * network events and starts a ping timer whose ticks feed the same battery path as real power
 * events. Socket errors and closes funnel into Disconnect, which unsubscribes, stops the timer and
 * raises Closed.
 */
using CdmUtilities;
using System;
using CdmUtilities;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Threading; 
using System.Threading.Tasks;
using System.IO;
using Newtonsoft.Json; 
using System.Reflection;
using WebSocket4Net;
using CdmMessaging;
using CdmMessaging.Init.Out;
using SuperSocket.ClientEngine;
using Microsoft.Win32;
using IxviDex.Events;
using App.DataTransfer;
using System.Net.NetworkInformation;
using System.Collections.Concurrent;
using System.Linq;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using CdmUtilities;
using CdmUtilities;
using System.Security.Cryptography; 
using CdmUtilities;
using System.Security.Authentication;

namespace MessageRouting
{ 
    /// <summary>
    /// Client for managing the Cdm connection, send / receive cdm messages
    /// </summary>
    public sealed class CdmClient : IWebSocketClient, ISocketOperations, IDisposable
    {
        public delegate void PowerModeChangedHandler(object sender, PowerModeChangedEventArgs e);
        public delegate void NetworkChangedHandler(object sender, EventArgs e);
        /// <summary>
        /// Static, so subscribers see events from every instance. PowerModeChanged is raised for
        /// each power event and for each timer tick; NetworkChanged is raised only when
        /// OnNetworkChanged finds a cached network name that differs or is missing.
        /// </summary>
        public static event PowerModeChangedHandler PowerModeChanged;
        public static event NetworkChangedHandler NetworkChanged;

        /// <summary>
        /// Created in the constructor; Connect attaches the handlers and opens it, and
        /// ReleaseResources disposes it.
        /// </summary>
        public WebSocket WebSocket { get; private set; } 


        public event EventHandler<AppCloseEventArgs> Closed;
        /// <summary>
        /// Set when OnMessageReceived subscribes the system events and cleared by Disconnect; it
        /// keeps a second message from adding the handlers again, which would make each event run
        /// its handler twice.
        /// </summary>
        public bool IsNetworkAndBatterSubscribe { get; set; }
        bool isConnected;
        /// <summary>
        /// Ping timer created by StartPingTimer and disposed by RestartPingTimer, Disconnect and
        /// ReleaseResources.
        /// </summary>
        Timer timer = null;
        Type logType = MethodBase.GetCurrentMethod().DeclaringType;
        /// <summary>
        /// Each semaphore has a single slot, so it acts as a lock: network handlers run one at a
        /// time, and battery sends run one at a time, but a network handler and a battery send can
        /// overlap.
        /// </summary>
        readonly SemaphoreSlim networkStatusSemaphore = new SemaphoreSlim(1, 1);
        readonly SemaphoreSlim batteryStatusSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Receives every inbound message, always on a pool thread started by OnMessageReceived.
        /// </summary>
        MessageRouter communicator = new MessageRouter();
         
        bool _disposed = false;

        private static readonly ILogger logger = LogManager.Instance.GetLogger("CdmController");
        /// <summary>
        /// The audit log gets the form of each message produced by ReceivedMessageParser, while
        /// logger gets the raw JSON at debug level.
        /// </summary>
        private static readonly ILogger auditLogger = LogManager.Instance.GetLogger("CdmAuditThisPC");

        public CdmClient(String cdmUri, String subprotocol,
            WebSocketVersion version)
        {
            logger.FormatInfo(logType, "URI = {0} , protocol = {1}", cdmUri, subprotocol);
            // Only builds the socket; nothing connects until Connect is called.
            WebSocket = new WebSocket(cdmUri, subprotocol, null, null, "", "", WebSocketVersion.Rfc6455, null, SslProtocols.Tls12, 0);
        }

        public void Connect()
        {
            try
            {
                  // This is a process-wide setting, so the callback also governs other connections
                  // in the process that rely on ServicePointManager validation.
                  ServicePointManager.ServerCertificateValidationCallback
               = OnValidationCallback;
                WebSocket.Opened += new EventHandler(OnOpened);
                WebSocket.Error += new EventHandler<SuperSocket.ClientEngine.ErrorEventArgs>(OnError);
                WebSocket.MessageReceived += new EventHandler<MessageReceivedEventArgs>(OnMessageReceived);
                WebSocket.Closed += new EventHandler(CdmClient_Closed);

                logger.LogInfo(logType, "Opening connection");
                // The outcome arrives through the handlers attached above. The catch covers only
                // exceptions thrown synchronously by the attachment or by Open.
                WebSocket.Open();
                
            }
            catch (System.Exception ex)
            {
                logger.LogError(logType, ex.ToString());
            }
        }

        /// <summary>
        /// Reached from the socket's Closed event, from OnError, from a failure in
        /// OnMessageReceived, and from direct calls. Each call unsubscribes the system events,
        /// stops the timer and raises Closed, whether or not the socket was still open.
        /// </summary>
        public void Disconnect()
        {

            UnsubscribeEvents();
            IsNetworkAndBatterSubscribe = false;
            logger.LogInfo(logType, "Unsubscribed the network and battery events");
            if (timer != null)
                timer.Dispose();
            logger.LogDebug(logType, "CDM closed event fired.");
            // Close runs only while the socket reports Open, so a call made from the socket's own
            // Closed event skips it and only does the cleanup.
            if (WebSocket != null && WebSocket.State == WebSocketState.Open)
            {
                WebSocket.Close();
                isConnected = false;
            }
            
            Closed?.Invoke(this, new AppCloseEventArgs("TERMINATE"));
        }

        /// <summary>
        /// There is no catch here, so failures in parsing for the audit line or in Send reach the
        /// caller. The audit line is written before the raw text is sent.
        /// </summary>
        public void SendMessage(string message)
        {
            ReceivedMessageParser jsonMessage = new ReceivedMessageParser(false);
            auditLogger.TraceFormat(logType, "CDM -> CORE: {0}", jsonMessage.ProcessMessage(JsonHelper.Deserialize(message)));
            logger.FormatDebug(logType, "CDM -> CORE: \n{0}\n\n", message);  
            WebSocket.Send(message);
        }

        void CdmClient_Closed(object sender, EventArgs e)
        {
            Disconnect();
        }

        /// <summary>
        /// Runs on the socket's receive thread. Parsing and audit happen here; routing is moved off
        /// this thread.
        /// </summary>
        void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            try
            {
                ReceivedMessageParser jsonMessage = new ReceivedMessageParser(true);
                logger.FormatDebug(logType, "CORE -> CDM: \n{0}\n\n", e.Message); 
                Dictionary<object, object> message = JsonHelper.Deserialize(e.Message.ToString());
                auditLogger.TraceFormat(logType, "CORE -> CDM: {0}", jsonMessage.ProcessMessage(message));
                // ClientSettings.Instance is shared, so once CdmEnabled is set to true below, this
                // block is skipped for later messages unless other code sets it back to null.
                if (ClientSettings.Instance.CdmEnabled == null)
                {
                    if (!IsNetworkAndBatterSubscribe)
                    {
                        SubscribeNetworkAndBattery();
                        IsNetworkAndBatterSubscribe = true;
                        logger.LogInfo(logType, "Subscribed the network and battery events");
                    }
                    ClientSettings.Instance.CdmEnabled = true;
                    logger.LogInfo(logType, "Initializing timer");
                    StartPingTimer();
                }
                // The task is not awaited, so the catch below never sees exceptions from Handle,
                // and messages may be routed concurrently and out of arrival order.
                Task task = Task.Run(() =>
                {
                    logger.LogDebug(logType, "Starting controller");
                    communicator.Handle(message);
                });
            }
            catch (System.Exception ex)
            {
                // A failure while parsing or logging one message ends the whole session through
                // Disconnect.
                logger.LogError(logType, "Exception in Receive", ex);
                Disconnect();
            }
        }

        void OnError(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            // e and its Exception are null-guarded so the log call cannot throw before Disconnect
            // runs.
            logger.LogError(logType, e?.Exception?.ToString());
            Disconnect(); 
            
        }
         
        /// <summary>
        /// Registers this client with ConnectionStatusNotifier before anything else, then sends the
        /// CDM init message. It carries the configured VERSION and a single Info log entry numbered
        /// 1.
        /// </summary>
        void OnOpened(object sender, EventArgs e)
        {
            isConnected = true;

            logger.LogInfo(logType, "Initializing client message communicator.");
            ConnectionStatusNotifier.Instance.SetClientSocket(this);
              
            logger.LogInfo(logType, "CDM Connected successfully via websocket. Sending Init");
            // This local shadows the MessageRouter field of the same name; here it is the
            // notifier.
            ConnectionStatusNotifier communicator = ConnectionStatusNotifier.Instance;
            CDM cdm = new CDM();
            cdm.CDMVersion = SettingsReader.GetValue(SettingsSection.Application, "VERSION", true);
            ComponentType componentType = ComponentType.Cdm;

            List<ErrorDetail> logEntryList = new List<ErrorDetail>();
            List<ErrorDetail> logList = logEntryList;
            ErrorDetail log = new ErrorDetail();
            log.LineNumber = 1;
            // DateTime.Now has Local kind, so the K specifier appends the machine's UTC offset,
            // such as +02:00, after the time.
            log.DateTime = DateTime.Now.ToString(@"yyyyMMddTHH:mm:ssK", CultureInfo.InvariantCulture);
            log.Level = "Info";
            log.LogEntry = "CDM initialized successfully. Waiting for init settings";  
            logList.Add(log);
            communicator.SendMessage(cdm, null, componentType, null, logEntryList);  
        }
        /// <summary>
        /// Accepts the server certificate only when its chain status has an UntrustedRoot entry
        /// and, for that entry, three checks pass. The chain must rebuild under the stricter
        /// policy, the public key must match the certificate stored at
        /// MigrationState.Instance.CertificateLocation, and the subject's simple name must equal
        /// this machine's host name. Any other outcome returns false, and so does any exception,
        /// such as an unreadable file or an empty collection that makes the index below throw.
        /// </summary>
        private bool OnValidationCallback(
    object sender,
    System.Security.Cryptography.X509Certificates.X509Certificate cert,
    System.Security.Cryptography.X509Certificates.X509Chain chain,
     System.Net.Security.SslPolicyErrors error)
        {
            logger.LogInfo(logType, "Validating server certificate");

            bool result = false;
            string commonName = Dns.GetHostName();
            try
            { 
                string cdmCertificate = MigrationState.Instance.CertificateLocation;
                string cdmCertificatePassword = "";
                X509Certificate2Collection cdmCertificates = new X509Certificate2Collection();
                cdmCertificates.Import(cdmCertificate, cdmCertificatePassword, X509KeyStorageFlags.PersistKeySet); 
                // Only the first certificate in the imported file is used for the key comparison.
                X509Certificate2 cdmCert = cdmCertificates[0];

                logger.FormatInfo(logType, "SSL policy error {0}", error);

                if (chain != null )
                {
                    if (chain.ChainStatus != null)
                    {
                         for (int index = 0; index < chain.ChainStatus.Length; index++)
                        {
                            if (chain.ChainStatus.Any())
                            {
                                if (chain.ChainStatus[index].Status == X509ChainStatusFlags.UntrustedRoot)
                                {
                                    if (chain.ChainPolicy != null)
                                    {
                                        chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                                        chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                                        // Revocation is checked online for every certificate in
                                        // the chain, waiting up to one minute to retrieve
                                        // revocation data.
                                        chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
                                        chain.ChainPolicy.VerificationFlags =
                                             X509VerificationFlags.AllFlags;

                                        // Built on a chain with the same policy: Mono's handshake chain
                                        // ignores the policy's flags when rebuilt, a new chain honours them.
                                        var policyChain = new X509Chain();
                                        policyChain.ChainPolicy.RevocationFlag = chain.ChainPolicy.RevocationFlag;
                                        policyChain.ChainPolicy.RevocationMode = chain.ChainPolicy.RevocationMode;
                                        policyChain.ChainPolicy.UrlRetrievalTimeout = chain.ChainPolicy.UrlRetrievalTimeout;
                                        policyChain.ChainPolicy.VerificationFlags = chain.ChainPolicy.VerificationFlags;
                                        // If the certificate is not an X509Certificate2, the cast
                                        // throws and the catch turns that into a rejection.
                                        if (policyChain.Build((X509Certificate2)cert))
                                        {
                                            // The public keys are compared as hex strings,
                                            // ignoring case, which ties acceptance to the stored
                                            // key rather than to any issuer.
                                            if (StringComparer.OrdinalIgnoreCase.Equals(((X509Certificate2)cert).GetPublicKeyString(), cdmCert.GetPublicKeyString()))
                                            {
                                                // SimpleName with false reads the subject, not the
                                                // issuer. The comparison ignores case, so a subject
                                                // of MYHOST matches a host named myhost.
                                                if (StringComparer.OrdinalIgnoreCase.Equals(((X509Certificate2)cert).GetNameInfo(X509NameType.SimpleName, false), commonName))
                                                {
                                                    logger.LogInfo(logType, "chain is valid");
                                                    result = true;
                                                    // A passing entry keeps scanning the remaining
                                                    // statuses; a failing one leaves the loop at once
                                                    // with false.
                                                    continue;
                                                }
                                            }

                                        }
                                        logger.LogInfo(logType, "chain is not valid");
                                        result= false;
                                        break;


                                    }


                                }
                            }
                        }

                    }
                }

            }
            catch (System.Exception ex)
            {
                logger.LogError(logType, "Caught exception while validating", ex);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Recreating the timer chooses the interval again from the current battery percentage.
        /// </summary>
        public void RestartPingTimer()
        {
            timer?.Dispose();
            StartPingTimer();
        }

        /// <summary>
        /// A reading of "100" gives a 300000 ms (five-minute) interval. Any other value gives 60000
        /// ms (one minute), including a null or unparsable value, which leaves percentage at 0. The
        /// due time of 0 makes the first tick run at once on a pool thread.
        /// </summary>
        public void StartPingTimer()
        {
            string percentageValue = NetworkDBOperations.SelectBatteryInfo()?.BatteryPercentage;
            float percentage; 
            bool status = float.TryParse(percentageValue, out percentage); 
            timer = percentage == 100f ? new Timer(CheckTimerStatus, null, 0, 300000) : new Timer(CheckTimerStatus, null, 0, 60000);
        }

        /// <summary>
        /// To handle the timer event
        /// </summary>
        /// <param name="state"></param>
        private async void CheckTimerStatus(object state)
        {
            // An exception must not leave this async void method: it would end the process.
            try
            {
                // Each tick fakes a StatusChange power event. Battery state is therefore re-read
                // and sent on change even without a system event, and PowerModeChanged subscribers
                // hear every tick.
                await Task.Run(new Action(RaisePowerStatusChange));
            }
            catch (System.Exception ex)
            {
                logger.LogError(logType, "Exception in timer tick", ex);
            }
        }

        /// <summary>
        /// Both NetworkAvailabilityChanged and NetworkAddressChanged land here, on system threads,
        /// so calls can arrive back to back.
        /// </summary>
        private void OnNetworkChanged(object sender, EventArgs e)
        {
            bool semaphoreHeld = false;
            try
            {
                logger.LogInfo(logType, "Network Availability Changed Event occured");
                // The availability and address events both land here and can fire together. This
                // semaphore lets only one handler at a time compare and update the cached names.
                // Each branch releases it at its end; the catch releases it when a branch throws.
                networkStatusSemaphore.Wait();
                semaphoreHeld = true;
                
                NetworkStateEventArgs networkState = NetworkDBOperations.SelectActiveConnection();
                String networkName = Convert.ToString(networkState.NetworkName);
                // Repeats the query with no delay while the LAN name reads Identifying..., holding
                // the semaphore, so other network events wait until the name resolves.
                while (networkName.Equals("Identifying...", StringComparison.InvariantCultureIgnoreCase))
                {
                    logger.LogDebug(logType, "Lan Network name is identifying..");
                    networkState = NetworkDBOperations.SelectActiveConnection();
                    networkName = Convert.ToString(networkState.NetworkName);
                }

                String wifiName = Convert.ToString(networkState.WifiName);
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    // The first event after startup, while either cached name is null, stores both
                    // names and reports without comparing.
                    if (ClientSettings.Instance.LanNetworkName == null || ClientSettings.Instance.WiFiNetworkName == null)
                    {
                        ClientSettings.Instance.LanNetworkName = networkName;
                        ClientSettings.Instance.WiFiNetworkName = wifiName;

                        NetworkChanged?.Invoke(sender, e);

                        SendNetworkMessage();
                    }
                    else if (!StringComparer.InvariantCultureIgnoreCase.Equals(ClientSettings.Instance.LanNetworkName, networkName))
                    {
                        logger.LogInfo(logType, "Sending lan network change message");
                        ClientSettings.Instance.NetworkStatus = !String.IsNullOrWhiteSpace(networkName);
                        NetworkChanged?.Invoke(sender, e);
                        SendNetworkMessage();

                        ClientSettings.Instance.LanNetworkName = networkName;
                    }
                    else if (!StringComparer.InvariantCultureIgnoreCase.Equals(ClientSettings.Instance.WiFiNetworkName, wifiName))
                    {
                        logger.LogInfo(logType, "Sending wifi network change message");
                        ClientSettings.Instance.NetworkStatus = !String.IsNullOrWhiteSpace(wifiName);
                        NetworkChanged?.Invoke(sender, e);
                        SendNetworkMessage();

                        ClientSettings.Instance.WiFiNetworkName = wifiName;
                    }

                    int count = networkStatusSemaphore.Release();
                    semaphoreHeld = false;
                    logger.LogInfo(logType, "NetworkStatus changed");
                }
                else
                {
                    logger.LogInfo(logType, "isPaired, Network Availability Changed Event occured");
                    // Both names empty counts as lost.
                    if (String.IsNullOrWhiteSpace(wifiName) && String.IsNullOrWhiteSpace(networkName))
                    {
                        logger.LogInfo(logType, "No Network Available, sending device connection lost");
                        ConnectionStatusNotifier.Instance.SendNetworkLostMessage(networkState, true);
                    }
                    else if (MigrationState.Instance.IsPaired)
                    {
                        if (StringComparer.InvariantCultureIgnoreCase.Equals(networkName, NetworkStatusCache.LastStatus?.Lan?.LanName))
                        {
                            if (StringComparer.InvariantCultureIgnoreCase.Equals(wifiName, NetworkStatusCache.LastStatus?.Wifi?.WifiName))
                            {
                                ConnectionStatusNotifier.Instance.SendNetworkReEstablishedMessage(networkState, true);
                            }
                        }
                    }
                    int count = networkStatusSemaphore.Release();
                    semaphoreHeld = false;
                }
            }
            catch (System.Exception ex)
            {
                logger.LogError(logType, "Exception Occured:", ex);
                if (semaphoreHeld)
                {
                    networkStatusSemaphore.Release();
                }
            }
        }

        /// <summary>
        /// Runs on a system event thread for real power changes and on a pool thread for timer
        /// ticks. The static event is raised for every mode, but only StatusChange leads to a
        /// battery check.
        /// </summary>
        void OnWindowsPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            PowerModeChanged?.Invoke(sender, e);
            logger.LogDebug(logType, "PowerMode Changed Event occured");
            PowerModes pm = e.Mode;
            if (pm == PowerModes.StatusChange)
            {
                SendBatteryStatus();
            }
        }

        private void SendNetworkMessage()
        {
            logger.LogInfo(logType, "Sending network message");
            // Connection details are read fresh here rather than reusing the names
            // OnNetworkChanged compared.
            var connection = NetworkDBOperations.SelectNetworkDetails();
            bool isWired = !(connection.ErrorCode == 2482);
            ConnectionStatusNotifier communicator = ConnectionStatusNotifier.Instance;

            var status = new CdmMessaging.Network.Out.Status();
            status.NetworkStatus = connection.Condition;
            status.FailureCode = connection.ErrorCode;
            status.Details = connection.Message;
            CdmMessaging.Network.Out.Status networkStatus = status;
            var lan = new LanInfo();
            lan.LanName = connection.LanNetworkName;
            lan.Type = connection.LanSecurityState;
            networkStatus.Lan = lan;
            var wifi = new WifiInfo();
            wifi.WifiName = connection.Name;
            wifi.Type = connection.WifiCategory;
            wifi.Authenticated = connection.WifiSecurityState;
            networkStatus.Wifi = wifi;
            // Cached before the send, so the no-network branch of OnNetworkChanged compares
            // against the last status built, even if sending it fails.
            NetworkStatusCache.LastStatus = status;
            communicator.SendMessage(status, null, ComponentType.Device, null, EntryListHolder.Entries);
            AppSettings.UpdateAppSetting(ComponentType.Controller.ToString(), (bool?)MigrationState.Instance.IsCdmEnabled);
            LogConfigUpdater.UpdatePattern(CdmConstants.CommonMigrationStatus.NETWORK_STATUS.ToString());
        }

        /// <summary>
        /// The battery code is read before taking the semaphore. Only codes 2465 and 0 are
        /// considered; any other code sends nothing and leaves LastBatteryStatus unchanged.
        /// </summary>
        private void SendBatteryStatus()
        {
            Tuple<String, int> tplBattery = NetworkDBOperations.SelectBatteryStatus();
            bool acPlugged = !(tplBattery.Item2 == 2465);

            batteryStatusSemaphore.Wait();
            // Released in the finally block, so a failed send does not block the later ticks.
            try
            {
                if (tplBattery.Item2 == 2465 || tplBattery.Item2 == 0)
                {
                    int? batteryStatus = ClientSettings.Instance.LastBatteryStatus;
                    // Tracing the test with last as the cached code: last null with 2465 sends, as
                    // a first report. Last null with 0 does nothing and records nothing. Last 0
                    // with 2465, or last 2465 with 0, sends because the code changed. A repeat of
                    // the cached code is dropped.
                    if (!(batteryStatus.HasValue || tplBattery.Item2 == 0) || (ClientSettings.Instance.LastBatteryStatus.HasValue && ClientSettings.Instance.LastBatteryStatus.Value != tplBattery.Item2))
                    {
                        // A code of 0 is sent even after migration with CDM disabled; a 2465 code
                        // is held back in that state.
                        if (!MigrationState.Instance.IsMigrated || MigrationState.Instance.IsCdmEnabled || tplBattery.Item2 == 0)
                        {
                            ConnectionStatusNotifier communicator = ConnectionStatusNotifier.Instance;
                            var status = new CdmMessaging.Battery.Out.Status();
                            status.Details = tplBattery.Item1;
                            status.FailureCode = tplBattery.Item2;
                            status.BatteryStatus = acPlugged;
                            communicator.SendMessage(status, null, ComponentType.Device, null, EntryListHolder.Entries);
                            AppSettings.UpdateAppSetting(ComponentType.Controller.ToString(), (bool?)MigrationState.Instance.IsCdmEnabled);
                            LogConfigUpdater.UpdatePattern(CdmConstants.CommonMigrationStatus.BATTERY_STATUS.ToString());
                        }
                        // Recorded even when the gate above suppressed the send, so a suppressed
                        // change is not sent on a later tick.
                        ClientSettings.Instance.LastBatteryStatus = tplBattery.Item2;
                    }
                }
            }
            finally
            {
                int count = batteryStatusSemaphore.Release();
            }
        }

        /// <summary>
        /// Register for  PowerMode and  NetworkAvailability Change
        /// </summary>
        public void SubscribeNetworkAndBattery()
        {
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(OnWindowsPowerModeChanged);
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(OnNetworkChanged);
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(OnNetworkChanged);

        }
        /// <summary>
        /// UnRegister for  PowerMode and  NetworkAvailability Change
        /// </summary>
        public void UnsubscribeEvents()
        {
            // Removing with a new delegate works because delegates compare equal when their target
            // and method match.
            SystemEvents.PowerModeChanged -= new PowerModeChangedEventHandler(OnWindowsPowerModeChanged);
            NetworkChange.NetworkAvailabilityChanged -= new NetworkAvailabilityChangedEventHandler(OnNetworkChanged);
            NetworkChange.NetworkAddressChanged -= new NetworkAddressChangedEventHandler(OnNetworkChanged);

        }

        /// <summary>
        /// Leaves the power subscription in place, so timer-independent battery reporting
        /// continues.
        /// </summary>
        public void UnregisterNetworkEvents()
        {
            NetworkChange.NetworkAvailabilityChanged -= new NetworkAvailabilityChangedEventHandler(OnNetworkChanged);
            NetworkChange.NetworkAddressChanged -= new NetworkAddressChangedEventHandler(OnNetworkChanged);
        }

        /// <summary>
        /// These explicit members only change the system event subscriptions; the socket itself is
        /// opened in Connect and closed in Disconnect.
        /// </summary>
        void IWebSocketClient.Reconnect()
        {
            UnsubscribeEvents();
        }

        void IWebSocketClient.Close()
        {
            UnregisterNetworkEvents();
        }

        void IWebSocketClient.Open()
        {
            SubscribeNetworkAndBattery();
        }

        /// <summary>
        /// Forwards to Closed, so handlers added through the interface receive the TERMINATE notice
        /// raised by Disconnect.
        /// </summary>
        event EventHandler<AppCloseEventArgs> IWebSocketClient.AppClosed
        {
            add { Closed += value; }
            remove { Closed -= value; }
        }

        /// <summary>
        /// Callers that hold the client as ISocketOperations get the same audit and debug logging
        /// as direct SendMessage calls.
        /// </summary>
        void ISocketOperations.Send(string message)
        {
            SendMessage(message);
        }

        /// <summary>
        /// Dispose the timer, semaphores and websocket on cdm close
        /// </summary>
        protected void ReleaseResources(bool disposing)
        {

            if (!_disposed)
            {
                if (disposing)
                {
                    if (timer != null)
                    {
                        timer.Dispose();
                    }
                    networkStatusSemaphore.Dispose();
                    batteryStatusSemaphore.Dispose();
                    WebSocket.Dispose();
                }
            }
            _disposed = true;
        }
        public void Dispose()
        {
             
            ReleaseResources(true);
            GC.SuppressFinalize(this); 
        }

        /// <summary>
        /// Feeds the timer tick into the normal power handler with the StatusChange mode.
        /// </summary>
        private void RaisePowerStatusChange()
        {
            OnWindowsPowerModeChanged(this, new PowerModeChangedEventArgs(PowerModes.StatusChange));
        }
    }
}
