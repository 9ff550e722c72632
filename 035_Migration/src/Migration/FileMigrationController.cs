/*
 * Runs the certificate handshake and the file-channel server control for a migration between an
 * old PC and a new PC, using one static handler that both machines give packets from the peer.
 * RegisterControlChannel passes a MigrationCallback wrapping HandleControlPacket to RequestValue
 * and keeps the returned id, which DeregisterControlChannel later passes to SendCommand. On the
 * old PC an OldPCIPAddressPacket leads to an address reply, a fresh server certificate and an
 * OldPCCertificatePacket. The new PC answers a NewPCIPAddressPacket with its own certificate, and
 * each side writes the peer's certificate to disk. Two reset events record that both certificates
 * exist, and a start-server command waits on them, so the handshake must finish before that
 * command or within its timeout. A stop packet sets a shared flag that makes later handshake
 * packets be ignored until RegisterControlChannel or CleanUpControlChannelResources clears it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Threading;
using CalvaDex;
using CalvaDex.Packets.FileMigration;

namespace Migration
{
    /// <summary>
    /// All state is static and shared by every caller in the process, so only one migration
    /// handshake can be tracked at a time.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class FileMigrationController
    {
        #region Private Members
        /// <summary>
        /// Id returned by RequestValue at registration; empty means no connection existed at
        /// registration, registration never happened, or the channel was already deregistered.
        /// </summary>
        private static string _controlChannelId;
        private static readonly ILogger _logger = LogManager.Instance.GetLogger(string.Empty);
        /// <summary>
        /// Passed as the source type with every log call.
        /// </summary>
        private static readonly Type _class = typeof(FileMigrationController);
        /// <summary>
        /// Name under which the callback is requested on the connection.
        /// </summary>
        private static readonly string _componentName = "FileMigration";
        /// <summary>
        /// These two flags are set at the start of the matching handshake branch and reset only at
        /// its end, so one left true means that branch threw partway.
        /// </summary>
        private static bool _receivedNewPCCertificateDuringMigration = false;
        private static bool _receivedOldPCIPAddressDuringMigration = false;
        /// <summary>
        /// Set by a MigrationStoppedPacket; while true, the two handshake branches and the server
        /// start are skipped. Cleared by RegisterControlChannel and CleanUpControlChannelResources.
        /// </summary>
        private static bool _receivedMigrationStopped = false;
        // Sets the event state to non-signaled, causing threads to block
        private static readonly ManualResetEvent _fileChannelReadyOnNewPCEvent = new ManualResetEvent(initialState: false);
        /// <summary>
        /// Not readonly because CleanUpControlChannelResources disposes and replaces both
        /// certificate events; the old-PC one is set after the server certificate is generated, the
        /// new-PC one after the peer's certificate is written.
        /// </summary>
        private static ManualResetEvent _oldPCCertificateReceivedEvent = new ManualResetEvent(initialState: false);
        private static ManualResetEvent _newPCCertificateReceivedEvent = new ManualResetEvent(initialState: false);
        #endregion

        #region Public Members
        /// <summary>
        /// Raised with the status and progress strings of each MigrationStatusPacket.
        /// </summary>
        public delegate void MigrationProgressHandler(string status, string progress);
        public static event MigrationProgressHandler MigrationProgress;
        /// <summary>
        /// Raised when a MigrationStoppedPacket arrives, after the certificate waits have been
        /// released.
        /// </summary>
        public delegate void MigrationStoppedHandler();
        public static event MigrationStoppedHandler MigrationStopped;
        /// <summary>
        /// Exposes the readonly event that is set once the old PC's CA certificate is on disk;
        /// CleanUpControlChannelResources neither replaces nor resets it, so once set it stays set
        /// here.
        /// </summary>
        public static ManualResetEvent FileChannelReadyOnNewPCEvent
        {
            get { return _fileChannelReadyOnNewPCEvent; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// This method will register with control channel
        /// </summary>
        public static void RegisterControlChannel()
        {
            // The stop flag is reset first so that a migration started after a stop processes
            // handshake packets again.
            IPeerConnection connection = RoutePolicy.GetConnection();
            _receivedMigrationStopped = false;

            // With no connection the id stays empty, which makes DeregisterControlChannel log a
            // warning and return; the success trace below is written either way.
            _controlChannelId = connection == null
                ? string.Empty
                : connection.RequestValue(_componentName, new MigrationCallback(HandleControlPacket));

            _logger.Trace(_class, "Successfully registered with control channel for " + _componentName);
        }

        /// <summary>
        /// This method will de-register with control channel
        /// </summary>
        public static void DeregisterControlChannel()
        {
            // An empty id covers never registered, registered without a connection, and already
            // deregistered, so a second call is a logged no-op.
            if (String.IsNullOrEmpty(_controlChannelId))
            {
                _logger.Warning(_class, "Trying to DeRegisterControlChannel for FileMigration but it was never registered before.");
                return;
            }
            // The id is cleared even when no connection exists now and SendCommand is not called.
            RoutePolicy.GetConnection()?.SendCommand(_controlChannelId);
            _controlChannelId = "";
            _logger.Trace(_class, "Successfully deregistered with control channel for " + _componentName);
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Polls once a second by process name, calling itself again while any match remains, so it
        /// returns only when none is found; each nested call logs its own end line. Process.Kill
        /// does not wait for the process to exit, so the caller uses this before deleting the
        /// folder.
        /// </summary>
        private static void CheckRunningRcloneProcess()
        {
            _logger.Trace(_class, "Start Implementation: " + nameof(CheckRunningRcloneProcess));
            Process[] AllProcesses = Process.GetProcessesByName(RcloneSettings.ProcessName);
            // A null array does not compare as greater than zero, so it is treated as no process
            // running.
            if (AllProcesses?.Length > 0)
            {
                _logger.Trace(_class, "Rclone process still hasn't exited. Waiting for 1 second!");
                Thread.Sleep(1000);
                CheckRunningRcloneProcess();
            }
            else
                _logger.Trace(_class, "No Rclone process running.");
            _logger.Trace(_class, "End Implementation: " + nameof(CheckRunningRcloneProcess));
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Prepares for another migration: it clears the stop flag and swaps in fresh non-signaled
        /// certificate events, so a later server start waits for new certificates instead of
        /// passing on events set last time.
        /// </summary>
        public static void CleanUpControlChannelResources()
        {
            _logger.Trace(_class, "Start Implementation : CleanUpControlChannelResourceForFileMigration");
            _receivedMigrationStopped = false;
            _oldPCCertificateReceivedEvent?.Dispose();
            _oldPCCertificateReceivedEvent = new ManualResetEvent(initialState: false);
            _newPCCertificateReceivedEvent?.Dispose();
            _newPCCertificateReceivedEvent = new ManualResetEvent(initialState: false);
            _logger.Trace(_class, "End Implementation : CleanUpControlChannelResourceForFileMigration");
        }
        /// <summary>
        /// Data to be received from peer pc
        /// </summary>
        /// <param name="packet">Received data</param>
        public static void HandleControlPacket(PacketBase packet)
        {
            if (packet == null)
            {
                throw new ArgumentNullException(nameof(packet));
            }
            // Branches on the command string and casts to the matching packet class, so a packet
            // whose class does not match its command throws InvalidCastException.
            string type = packet.Command;

            switch (type)
            {
                case "NewPCCertificatePacket":
                    // Ignored after a stop until the flag is cleared.
                    if (!_receivedMigrationStopped)
                    {
                        _receivedNewPCCertificateDuringMigration = true;
                        _logger.Trace(_class, "Received NewPCCertificatePacket.");

                        NewPCCertificatePacket newPCCertificatePacket = (NewPCCertificatePacket)packet;
                        string newPcCertificate = newPCCertificatePacket.Certificate;

                        // The certificate arrives as Base64 of UTF-8 text; it is decoded back to
                        // text and written over ClientCaPath. Invalid Base64 throws
                        // FormatException before the event is set.
                        File.WriteAllText(RcloneSettings.ClientCaPath,
                            Encoding.UTF8.GetString(Convert.FromBase64String(newPcCertificate)));
                        // The event is set before the existence check, so a waiting server start
                        // is released even if the check then throws; that start checks
                        // ClientCaPath itself.
                        _newPCCertificateReceivedEvent.Set();
                        if (File.Exists(RcloneSettings.ClientCaPath))
                        {
                            _logger.Trace(_class, "Received Client CA certificate from NewPC.");
                        }
                        else
                        {
                            _logger.Error(_class, "Failed to receive Client CA certificate from Newpc");
                            throw new CdmException((int)ErrorTypes.FileTransferFileDoesNotExist,
                                "Failed to receive NewPC certificate",
                                false);
                        }
                        _receivedNewPCCertificateDuringMigration = false;
                    }
                    break;

                // Not gated by the stop flag. Besides the certificate, the packet carries the old
                // PC's drive root, home folder, NT user exclusions and quarantine locations, which
                // are stored in MigrationSettings.
                case "OldPCCertificatePacket":
                    _logger.Trace(_class, "Received OldPCCertificatePacket.");
                    OldPCCertificatePacket oldPCCertificatePacket = (OldPCCertificatePacket)packet;

                    string oldPcCertificate = oldPCCertificatePacket.Certificate;
                    MigrationSettings.OldPCDriveRoot = oldPCCertificatePacket.OldPCOSDrive;
                    MigrationSettings.OldPCLoggedInUserHomeLocation = oldPCCertificatePacket.OldPCLoggedInUserHomeLocation;
                    MigrationSettings.NtUserExclusions = oldPCCertificatePacket.NtUserExclusion;
                    MigrationSettings.OldPCAntivirusQuarantineLocation = oldPCCertificatePacket.OldPCAntivirusQuarantineLocation;

                    // Uses the same Base64-of-UTF-8 encoding that the OldPCIPAddressPacket branch
                    // builds when it sends this packet.
                    File.WriteAllText(RcloneSettings.CaCertPath,
                        Encoding.UTF8.GetString(Convert.FromBase64String(oldPcCertificate)));

                    if (File.Exists(RcloneSettings.CaCertPath))
                    {
                        _logger.Trace(_class, "Received CA certificate from OldPC");
                    }
                    else
                    {
                        _logger.Error(_class, "Failed to receive CA certificate from OldPC");
                        throw new CdmException((int)ErrorTypes.FileTransferFileDoesNotExist,
                             "Failed to receive OldPC certificate",
                             false);
                    }

                    // Readiness is signaled only after the CA file exists; a failed check throws
                    // first and leaves the event unset.
                    FileChannelReadyOnNewPCEvent.Set();
                    break;

                case "NewPCIPAddressPacket":
                    // Hostname is read into oldPCIPAddress; both values are the ones the other
                    // side put in its reply, and they are passed in this order to
                    // CreateCertificate.
                    NewPCIPAddressPacket newPCIPAddressPacket = (NewPCIPAddressPacket)packet;

                    string newPCIPAddress = newPCIPAddressPacket.IPAddress;
                    string oldPCIPAddress = newPCIPAddressPacket.Hostname;

                    CertificateWriter.CreateCertificate(RcloneSettings.ClientCertificateFolder, newPCIPAddress, oldPCIPAddress);

                    _logger.Trace(_class, "Certificate generated successfully on NewPC");

                    // The certificate is sent only if CreateCertificate produced the file;
                    // otherwise the branch throws.
                    if (File.Exists(RcloneSettings.ClientCertPath))
                    {
                        IPeerConnection connection = RoutePolicy.GetConnection();
                        if (connection != null)
                        {
                            var newPCCertificatePacketv2 = new NewPCCertificatePacket();
                            // Encodes the file text as UTF-8 and then Base64, the form the
                            // NewPCCertificatePacket branch decodes.
                            newPCCertificatePacketv2.Certificate = Convert.ToBase64String(
                                Encoding.UTF8.GetBytes(File.ReadAllText(RcloneSettings.ClientCertPath)));
                            // A separate lookup supplies the address field, which is left empty if
                            // that lookup returns null.
                            IPeerConnection addressSource = RoutePolicy.GetConnection();
                            newPCCertificatePacketv2.IPAddress = addressSource == null
                                ? string.Empty
                                : addressSource.AddressOfOtherPc;
                            // The packet is handed to ShutDown with false; with no connection
                            // nothing is passed on, but the success trace is still logged.
                            connection.ShutDown(newPCCertificatePacketv2, false);
                        }
                        _logger.Trace(_class, "Certificate sent successfully to OldPC");
                    }
                    else
                    {
                        _logger.Error(_class, "Certificate file doesn't exist");
                        throw new CdmException((int)ErrorTypes.FileTransferFileDoesNotExist,
                             "NewPC certificate file doesn't exist",
                             false);
                    }
                    break;
                // Process OldPCIPAddressPacket on OldPC
                case "OldPCIPAddressPacket":
                    // Skipped after a stop. Running rclone processes are ended and the old server
                    // certificate folder removed before a new certificate is generated into that
                    // folder.
                    if (!_receivedMigrationStopped)
                    {
                        _receivedOldPCIPAddressDuringMigration = true;

                        string certWriteLocation = RcloneSettings.ServerCertificateFolder;
                        // Processes are killed only when the folder exists; with no folder,
                        // running rclone processes are left alone.
                        if (Directory.Exists(certWriteLocation))
                        {
                            Process[] processes = Process.GetProcessesByName(RcloneSettings.ProcessName);
                            if (processes != null)
                            {
                                if (processes.Length > 0)
                                {
                                    _logger.Trace(_class, "Rclone processes already running. Killing all of them.");
                                    foreach (Process process in processes)
                                    {
                                        // HasExited is checked so that processes which ended after
                                        // the lookup are not killed again.
                                        if (!process.HasExited)
                                        {
                                            process.Kill();
                                        }
                                    }
                                    // Waits until no process by that name remains before the
                                    // recursive delete.
                                    CheckRunningRcloneProcess();
                                }
                            }

                            _logger.Trace(_class, "Directory Rclone already exists. Deleting it.");
                            Directory.Delete(certWriteLocation, true);
                        }

                        // Each value comes from its own GetConnection call; a missing connection
                        // gives an empty string.
                        IPeerConnection remoteSource = RoutePolicy.GetConnection();
                        string remoteAddress = remoteSource == null ? string.Empty : remoteSource.AddressOfOtherPc;
                        IPeerConnection localSource = RoutePolicy.GetConnection();
                        string localAddress = localSource == null ? string.Empty : localSource.HostnameOfOtherPc;
                        // Like the lines above it, a missing connection gives a default; no reply is sent then.
                        AddressKind addressKind = RoutePolicy.GetConnection()?.ConnectionMethod ?? default(AddressKind);
                        IPeerConnection sender = RoutePolicy.GetConnection();
                        if (sender != null)
                        {
                            // The reply carries the other side's address and hostname as seen from
                            // here, plus how the connection was made; the other side answers it
                            // with its certificate.
                            var newPCIPAddressPacketv2 = new NewPCIPAddressPacket();
                            newPCIPAddressPacketv2.IPAddress = remoteAddress;
                            newPCIPAddressPacketv2.Hostname = localAddress;
                            newPCIPAddressPacketv2.ConnectionMethod = addressKind;
                            sender.ShutDown(newPCIPAddressPacketv2, false);
                        }
                        _logger.Trace(_class, "Successfully sent NewPCIPAddressPacket from OldPC to NewPC");

                        OldPCIPAddressPacket oldPCIPAddressPacket = (OldPCIPAddressPacket)packet;

                        // Field names as given: IPAddress is passed first and Hostname second to
                        // CreateCertificate for the server folder.
                        string oldPCIPAddress1 = oldPCIPAddressPacket.IPAddress;
                        string newPCIPAddress1 = oldPCIPAddressPacket.Hostname;

                        CertificateWriter.CreateCertificate(RcloneSettings.ServerCertificateFolder, oldPCIPAddress1, newPCIPAddress1);
                        // Set before the file check, so a waiting server start can proceed and
                        // then fail on its own ServerCertificatePath check.
                        _oldPCCertificateReceivedEvent.Set();
                        _logger.Trace(_class, "Certificate generated successfully on OldPC");

                        if (File.Exists(RcloneSettings.ServerCertificatePath))
                        {
                            List<string> ntUserFiles = new List<string>();
                            List<string> foundNtUserFiles = AccountPictureHelper.ListNtUserFiles();
                            // The list stays empty when none are found or the helper returns null,
                            // so the packet never carries a null exclusion list.
                            if (foundNtUserFiles?.Count > 0)
                            {
                                ntUserFiles = AccountPictureHelper.ListNtUserFiles();
                            }

                            IPeerConnection certificateSender = RoutePolicy.GetConnection();
                            if (certificateSender != null)
                            {
                                var oldPCCertificatePacketv2 = new OldPCCertificatePacket();
                                oldPCCertificatePacketv2.Certificate = Convert.ToBase64String(
                                    Encoding.UTF8.GetBytes(File.ReadAllText(RcloneSettings.ServerCertificatePath)));
                                // Takes the first three characters of WindowsFolder, for example
                                // C:\Windows gives C:\; a value shorter than three characters
                                // throws ArgumentOutOfRangeException.
                                oldPCCertificatePacketv2.OldPCOSDrive = ConfigReader.GetValue(SettingScope.Default, "WindowsFolder", false).Substring(0, 3);
                                oldPCCertificatePacketv2.OldPCLoggedInUserHomeLocation = AccountPictureHelper.GetUserHomeFolder();
                                oldPCCertificatePacketv2.NtUserExclusion = ntUserFiles;
                                oldPCCertificatePacketv2.OldPCAntivirusQuarantineLocation = AntivirusUnifier.GetQuarantineLocations();
                                certificateSender.ShutDown(oldPCCertificatePacketv2, false);
                            }
                            _logger.Trace(_class, "Certificate sent successfully to NewPC");
                        }
                        else
                        {
                            _logger.Error(_class, "Certificate file doesn't exist");
                            throw new CdmException((int)ErrorTypes.FileTransferFileDoesNotExist,
                                 "OldPC certificate file doesn't exist",
                                 false);
                        }
                        // Only reached when the certificate branch finished without an exception.
                        _receivedOldPCIPAddressDuringMigration = false;
                    }
                    break;

                case "ServerCommandPacket":

                    ServerCommandPacket serverCommandPacket = (ServerCommandPacket)packet;

                    // The packet object itself is formatted into the message, so the logged text
                    // is whatever its ToString returns.
                    _logger.Trace(_class, string.Format("Server command received. ServerCommand : {0}", serverCommandPacket));

                    // Command kinds other than the four below are ignored without a log line.
                    switch (serverCommandPacket.ServerCommand)
                    {
                        case ServerCommandPacket.CommandKind.Value0:
                            // Blocks the control-packet handler until both certificate events
                            // have been set, each wait for at most FileChannelConnectivityLostInSeconds.
                            // The old-PC event is set only by the OldPCIPAddressPacket branch and
                            // the new-PC event only by the NewPCCertificatePacket branch; a
                            // MigrationStoppedPacket sets both. A certificate that has not arrived
                            // in time fails the command like a missing certificate file.
                            TimeSpan certificateWait = TimeSpan.FromSeconds(ConfigReader.GetInt("FileChannelConnectivityLostInSeconds"));
                            // The waits run in order and short-circuit: if the old-PC wait times
                            // out, the new-PC one is not tried. With a setting of 30 seconds, the
                            // total wait can reach 60 seconds.
                            if (!_oldPCCertificateReceivedEvent.WaitOne(certificateWait) || !_newPCCertificateReceivedEvent.WaitOne(certificateWait))
                            {
                                throw new CdmException((int)ErrorTypes.FileTransferPc2PcClientOperationFailed,
                                     "Certificates not received before the server start",
                                     false);
                            }
                            // A stop sets both events to release the wait; in that case the server
                            // is not started and nothing is thrown.
                            if (_receivedMigrationStopped)
                            {
                                break;
                            }

                            // ClientCaPath is written by the NewPCCertificatePacket branch and
                            // ServerCertificatePath by CreateCertificate in the
                            // OldPCIPAddressPacket branch; both must exist before the server is
                            // started.
                            if (!File.Exists(RcloneSettings.ClientCaPath))
                            {
                                _logger.Error(_class, "New PC certificate did not exist on Old PC: <{0}>", RcloneSettings.ClientCaPath);
                                throw new CdmException((int)ErrorTypes.FileTransferPc2PcClientOperationFailed,
                                     "NewPC certificate file doesn't exist",
                                     false);
                            }
                            if (!File.Exists(RcloneSettings.ServerCertificatePath))
                            {
                                _logger.Error(_class, "Old PC certificate did not exist on Old PC: <{0}>", RcloneSettings.ServerCertificatePath);
                                throw new CdmException((int)ErrorTypes.FileTransferPc2PcClientOperationFailed,
                                     "OldPC certificate file doesn't exist",
                                     false);
                            }
                            _logger.Trace(_class, "Initializing file channel server");
                            // Initialize is called before StartHttpServer, which takes the
                            // address, drive letter, filter rules and cache time from the packet.
                            FileChannelServer.Instance.Initialize();
                            _logger.Trace(_class, "Starting file channel server");
                            FileChannelServer.Instance.StartHttpServer(serverCommandPacket.IpAddress, serverCommandPacket.DriveLetter,
                            serverCommandPacket.FilterRules, serverCommandPacket.DirCacheTime);
                            _logger.Trace(_class, "File channel servers starting for DriveLetter: {0}", serverCommandPacket.DriveLetter);
                            break;

                        case ServerCommandPacket.CommandKind.Value1:
                            FileChannelServer.Instance.StopHttpServers(false);
                            _logger.Trace(_class, "File channel servers stopping for DriveLetter: {0}", serverCommandPacket.DriveLetter);
                            break;

                        case ServerCommandPacket.CommandKind.Value2:
                            // CaCertPath is written by the OldPCCertificatePacket branch; without
                            // it the completion is only traced and otherwise ignored.
                            if (File.Exists(RcloneSettings.CaCertPath))
                            {
                                // On success the drive, password and port go to the client; on
                                // failure the branch throws with the drive letter and the peer's
                                // error message.
                                if (serverCommandPacket.Success)
                                {
                                    FileChannelClient.Instance.ServerStartComplete(serverCommandPacket.DriveLetter,
                                        serverCommandPacket.Password,
                                        serverCommandPacket.Port);
                                    _logger.Trace(_class, "File channel servers start complete for DriveLetter: {0}", serverCommandPacket.DriveLetter);
                                }
                                else
                                {
                                    _logger.Error(_class, "Failed to start server for DriveLetter: {0}, Reason: {1}",
                                        serverCommandPacket.DriveLetter,
                                        serverCommandPacket.ErrorMessage);
                                    throw new CdmException((int)ErrorTypes.FileTransferPc2PcClientOperationFailed,
                                        string.Format("Failed to start server for Drive {0}. Reason: {1}",
                                            serverCommandPacket.DriveLetter,
                                            serverCommandPacket.ErrorMessage), false);
                                }
                            }
                            else
                            {
                                _logger.Trace(_class, "Server certificate does not exist on the client: {0} for serverCommand: {1}",
                                    RcloneSettings.CaCertPath, serverCommandPacket);
                            }
                            break;

                        case ServerCommandPacket.CommandKind.Value3:
                            // Stop completion is forwarded without any certificate check.
                            FileChannelClient.Instance.ServerStopComplete(serverCommandPacket.DriveLetter);
                            _logger.Trace(_class, "File channel servers stop complete for DriveLetter: {0}", serverCommandPacket.DriveLetter);
                            break;
                    }
                    break;
                case "MigrationStatusPacket":
                    _logger.Trace(_class, " Received Migration Status packet");
                    MigrationStatusPacket migrationStatusPacket = (MigrationStatusPacket)packet;
                    // Signal registered events
                    MigrationProgressHandler migrationProgress = MigrationProgress;
                    migrationProgress?.Invoke(migrationStatusPacket.MigrationStatus, migrationStatusPacket.MigrationProgress);
                    break;
                case "MigrationStoppedPacket":
                    CalvaDex.Packets.MigrationStop.MigrationStoppedPacket migrationStoppedPacket =
                        (CalvaDex.Packets.MigrationStop.MigrationStoppedPacket)packet;

                    // The flag is set before the events so that a released start-server wait sees
                    // it and returns without starting the server.
                    _receivedMigrationStopped = true;
                    _oldPCCertificateReceivedEvent.Set();
                    _newPCCertificateReceivedEvent.Set();

                    // Signal registered events
                    MigrationStoppedHandler migrationStopped = MigrationStopped;
                    // Same copy-then-invoke pattern as for the progress event.
                    migrationStopped?.Invoke();
                    break;
                // Unknown commands are logged and dropped without throwing.
                default:
                    _logger.Error(_class, "ERROR: Unknown packet");
                    break;
            }
        }

        #endregion
    }
}
