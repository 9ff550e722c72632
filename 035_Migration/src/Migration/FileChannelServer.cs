/*
 * Serves this machine's drives to a peer PC by running an external file-transfer utility
 * (RcloneLauncher, RcloneSettings) as HTTP servers. Initialize runs first: it recreates an empty
 * server config, maps drive letters to DriveInfo objects and registers a local remote in that
 * config. StartHttpServer then looks up the requested letter in that map and calls
 * HttpServerStartUpForDrive. That method opens a firewall rule, launches the server with a fresh
 * random password, waits for its log and port, and sends the port and password to the peer through
 * RoutePolicy's connection. StopHttpServers and Terminate kill the server processes and reset the
 * shared state; StopHttpServers empties the drive map, so Initialize must run again before the
 * next StartHttpServer. A static cancellation token, set by Terminate, is checked between most
 * steps so that work in flight stops early.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CalvaDex.Packets.FileMigration;

namespace Migration {
    public sealed class FileChannelServer {
        private FileChannelServer() {}

        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode builds the single instance on first access
        /// to Instance. The settings-reading field initializers run inside that construction, so a
        /// failure there surfaces from the first Instance access and is rethrown on later accesses
        /// too.
        /// </summary>
        private static readonly Lazy<FileChannelServer> lazyInstance = new Lazy<FileChannelServer>(() => { return new FileChannelServer(); });

        public static FileChannelServer Instance { get { return lazyInstance.Value; } }

        private static readonly ILogger Log = LogManager.Instance.GetLogger(StringHolder.Text);
        private static readonly Type logSourceType = typeof(FileChannelServer);
        /// <summary>
        /// Id of the most recently started server process, whatever drive it serves. It is only
        /// logged, updated by each start or restart, and reset to null by StopHttpServers.
        /// </summary>
        private int? processId;
        /// <summary>
        /// 67 characters: 26 upper-case letters, 26 lower-case letters, 10 digits and 5 symbols.
        /// GeneratePassword maps random bytes onto them.
        /// </summary>
        private const string AllowedCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz1234567890.!-_=";
        /// <summary>
        /// Counts the one-second waits in CheckRunningRcloneProcess. It is reset to 0 after the
        /// wait has finished and whenever the limit forces a kill.
        /// </summary>
        private int waitAttempts;
        private char currentDriveLetter;
        /// <summary>
        /// Holds "letter:port" for the last drive served, for example "D:50123". StopHttpServers
        /// resets it to an empty string.
        /// </summary>
        private string servedDrive = "";
        private readonly string oldPcRemote = ConfigReader.GetValue(SettingScope.Application, "OldPCRemote", true);
        private readonly string userName = ConfigReader.GetValue(SettingScope.Application, "UserName", true);
        /// <summary>
        /// Keyed by the first character of DriveInfo.Name, for example 'C' for "C:\". Char keys are
        /// case-sensitive, so lookups must use the same case the drive names use. Initialize fills
        /// it, and StopHttpServers clears it.
        /// </summary>
        private readonly Dictionary<char, DriveInfo> drives = new Dictionary<char, DriveInfo>();
        private readonly object syncLock = new object();
        /// <summary>
        /// Upper bound on the one-second waits CheckRunningRcloneProcess makes before it kills the
        /// utility again. Convert.ToInt32 reads a null setting as 0.
        /// </summary>
        private readonly int processExitWaitTimeoutInSeconds = Convert.ToInt32(ConfigReader.GetValue(SettingScope.Application, "FileTransferUtilProcessExitWaitTimeoutInSeconds", true), CultureInfo.InvariantCulture);
        private readonly bool enableMemoryMonitor = Convert.ToBoolean(ConfigReader.GetValue(SettingScope.Application, "EnableFileTransferUtilMemoryMonitor", true));
        /// <summary>
        /// The source and its token are static and shared by every caller. Nothing in this class
        /// creates a new source, so once Terminate cancels it, every later check sees cancellation
        /// for the rest of the process.
        /// </summary>
        private static CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private static CancellationToken cancellationToken = cancellationTokenSource.Token;

        /// <summary>
        /// Each random byte picks one character by taking the byte modulo 67. Byte 3 gives 'D', and
        /// byte 200 gives index 66, which is '='. The result is always exactly length characters
        /// long.
        /// </summary>
        private static string GeneratePassword(int length) {
            var bytes = new byte[length];
            using (var random = RandomNumberGenerator.Create()) {
                random.GetBytes(bytes);
            }
            return new string(bytes.Select(b => AllowedCharacters[b % AllowedCharacters.Length]).ToArray());
        }

        /// <summary>
        /// Remembers the last letter StartHttpServer was asked for, even when no server started.
        /// StopHttpServers puts it into its stop packet.
        /// </summary>
        private char DriveLetter {
            get { return currentDriveLetter; }
            set { currentDriveLetter = value; }
        }

        /// <summary>
        /// Must run before StartHttpServer, because it fills the drive map that StartHttpServer
        /// looks letters up in. It returns quietly once cancellation has been requested.
        /// </summary>
        public void Initialize() {
            try {
                if (cancellationToken.IsCancellationRequested) {
                    Log.Debug(logSourceType, "Cancellation requested: Skipping Init");
                    return;
                }
                var configDirectory = Path.GetDirectoryName(RcloneSettings.ServerConfigPath);
                if (!Directory.Exists(configDirectory)) {
                    Directory.CreateDirectory(configDirectory);
                }
                // Deleting and recreating the config drops any remote left over from earlier runs.
                // The config create command then adds its one remote to the fresh file.
                if (File.Exists(RcloneSettings.ServerConfigPath)) {
                    File.Delete(RcloneSettings.ServerConfigPath);
                }
                // Close releases the handle at once, so the external process can open and write
                // the file.
                File.Create(RcloneSettings.ServerConfigPath).Close();
                foreach (var drive in DriveInfo.GetDrives()) {
                    drives[drive.Name[0]] = drive;
                }
                // Drive letters given as folders of this machine (setting DriveLetterFolders) are served from the drive that holds the folder.
                foreach (var letter in DriveLetterMap.Folders) {
                    // A drive qualifies when the folder path starts with its name, and sorting by
                    // name length then taking Last picks the longest such name. For example,
                    // folder "E:\Data" with drives "C:\" and "E:\" gives "E:\". If no drive
                    // matches, Last throws InvalidOperationException, which the general catch logs
                    // and rethrows.
                    drives[letter.Key[0]] = DriveInfo.GetDrives().Where(d => letter.Value.StartsWith(d.Name, StringComparison.Ordinal)).OrderBy(d => d.Name.Length).Last();
                }
                // Asks the utility to create a remote named oldPcRemote of type local with
                // copy_links enabled, stored in the server config file.
                var arguments = " config create " + oldPcRemote + " local copy_links true --config \"" + RcloneSettings.ServerConfigPath + "\"";
                using (var process = RcloneLauncher.Create(arguments)) {
                    RcloneLauncher.Start(process);
                    // Reading all output before WaitForExit keeps the child from blocking on a
                    // full output pipe. The same text then serves as the failure reason.
                    var output = process.StandardOutput.ReadToEnd().Trim();
                    process.WaitForExit();
                    if (process.ExitCode == 0) {
                        if (cancellationToken.IsCancellationRequested) {
                            Log.Debug(logSourceType, "Cancellation requested : Skipping Init");
                            return;
                        }
                        Log.Debug(logSourceType, "Remote configuration created successfully for server setup");
                    } else {
                        if (cancellationToken.IsCancellationRequested) {
                            Log.Debug(logSourceType, "Cancellation requested : Skipping Init");
                            return;
                        }
                        Log.Error(logSourceType, "Failed to create remote configuration before server setup. Reason:" + output);
                        // A nonzero exit throws only when the output contains "Failed", "Error" or
                        // "Usage" (case-sensitive). Otherwise the error is only logged and
                        // Initialize returns normally.
                        if (output.Contains("Failed") || output.Contains("Error") || output.Contains("Usage")) {
                            throw new CdmException((int)ErrorTypes.FileTransferRunFileTransferRemoteConfigurationFailed, "Reason: " + output, false);
                        }
                    }
                }
            } catch (ArgumentException ex) {
                Log.Error(logSourceType, "Arguments passed are wrong", ex);
                throw;
            } catch (CdmException ex) {
                Log.Error(logSourceType, "CDM Exception", ex);
                throw;
            } catch (Exception ex) {
                Log.Error(logSourceType, "Unknown Exception: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Serves one drive per call. An unknown letter, and any exception, are reported to the
        /// peer as a failed start packet. A drive that exists but is not ready or not Fixed is
        /// skipped silently, with no packet and no servedDrive change.
        /// </summary>
        public void StartHttpServer(string ipAddress, char driveLetter, string filterRules, string dirCacheTime = null) {
            Log.Debug(logSourceType, "Start Implementation : StartHttpServer");
            if (cancellationToken.IsCancellationRequested) {
                Log.Debug(logSourceType, "Cancellation requested : Skipping StartHttpServer");
                return;
            }
            Log.InfoFormat(logSourceType, "Filter Rules for DriveLetter <{0}>: \n<{1}>", driveLetter, filterRules);
            string password;
            DriveInfo drive;
            try {
                // A '\0' letter means the drive holding the WindowsFolder setting, for example
                // "C:\Windows" gives 'C'. An empty setting makes [0] throw, and the general catch
                // reports that to the peer.
                if (driveLetter == '\0') {
                    driveLetter = ConfigReader.GetValue(SettingScope.Default, "WindowsFolder", false)[0];
                }
                password = GeneratePassword(32);
                DriveLetter = driveLetter;
                if (drives.TryGetValue(driveLetter, out drive)) {
                    if (drive.IsReady) {
                        if (drive.DriveType == DriveType.Fixed) {
                            if (cancellationToken.IsCancellationRequested) {
                                Log.Debug(logSourceType, "Cancellation requested : Skipping StartHttpServer");
                                return;
                            }
                            Process serverProcess;
                            // The path handed to the server comes from DriveLetterMap.ToLocalPath,
                            // so a letter mapped to a folder is served from that folder instead of
                            // the drive root.
                            var port = HttpServerStartUpForDrive(false, out serverProcess, driveLetter, DriveLetterMap.ToLocalPath(driveLetter + ":\\"), password, ipAddress, filterRules, dirCacheTime);
                            // HttpServerStartUpForDrive returns 1 instead of a port when
                            // cancelled. This check returns before that value could be stored in
                            // servedDrive.
                            if (cancellationToken.IsCancellationRequested) {
                                Log.Debug(logSourceType, "Cancellation requested : Skipping StartHttpServer");
                                return;
                            }
                            servedDrive = drive.Name.Replace(":\\", "") + ":" + port.ToString(CultureInfo.InvariantCulture);
                            // The password has already reached the peer in the success packet sent
                            // by HttpServerStartUpForDrive.
                            password = string.Empty;
                            Log.Info(logSourceType, "The drive <" + drive.Name + "> is served.");
                        }
                    }
                } else {
                    if (cancellationToken.IsCancellationRequested) {
                        Log.Debug(logSourceType, "Cancellation requested : Skipping StartHttpServer");
                        return;
                    }
                    password = string.Empty;
                    string message = "Could not start server as no drive existed for drive letter: " + driveLetter.ToString();
                    Log.ErrorFormat(logSourceType, message);
                    // A letter missing from the map ends the call without an exception; the peer
                    // learns of it only from this failure packet.
                    IPeerConnection connection = RoutePolicy.GetConnection();
                    if (connection != null) {
                        var packet = new ServerCommandPacket(ServerCommandPacket.CommandKind.Value2);
                        packet.DriveLetter = driveLetter;
                        packet.Success = false;
                        packet.ErrorMessage = message;
                        connection.ShutDown(packet, false);
                    }
                }
            } catch (ArgumentException ex) {
                Log.Error(logSourceType, "Incorrect arguments passed", ex);
                IPeerConnection connection = RoutePolicy.GetConnection();
                if (connection != null) {
                    var packet = new ServerCommandPacket(ServerCommandPacket.CommandKind.Value2);
                    packet.DriveLetter = driveLetter;
                    packet.Success = false;
                    packet.ErrorMessage = ex.Message;
                    connection.ShutDown(packet, false);
                }
                throw;
            } catch (CdmException ex) {
                Log.Error(logSourceType, "CDM Exception", ex);
                IPeerConnection connection = RoutePolicy.GetConnection();
                if (connection != null) {
                    var packet = new ServerCommandPacket(ServerCommandPacket.CommandKind.Value2);
                    packet.DriveLetter = driveLetter;
                    packet.Success = false;
                    packet.ErrorMessage = ex.Message;
                    connection.ShutDown(packet, false);
                }
                throw;
            } catch (Exception ex) {
                Log.Error(logSourceType, "Unknown Exception", ex);
                IPeerConnection connection = RoutePolicy.GetConnection();
                if (connection != null) {
                    var packet = new ServerCommandPacket(ServerCommandPacket.CommandKind.Value2);
                    packet.DriveLetter = driveLetter;
                    packet.Success = false;
                    packet.ErrorMessage = ex.Message;
                    connection.ShutDown(packet, false);
                }
                throw;
            } finally {
                Log.Debug(logSourceType, "End Implementation : StartHttpServer");
            }
        }

        /// <summary>
        /// Kill failures are logged as warnings, not rethrown, so the wait and the state reset
        /// still run. isTerminating suppresses the stop packet, because Terminate tears down the
        /// control channel afterwards.
        /// </summary>
        public void StopHttpServers(bool isTerminating = false) {
            Log.Debug(logSourceType, "Stopping the HTTP servers");
            try {
                // Ends every process with the utility's name on the machine, not only servers
                // started by this instance.
                KillRcloneProcess();
            } catch (Exception ex) {
                Log.Warn(logSourceType, "Exception = " + ex.Message + " \nDetails = " + ex.ToString());
            }
            Log.Debug(logSourceType, "Trying to check if the rclone process is still running.");
            CheckRunningRcloneProcess();
            waitAttempts = 0;
            processId = null;
            servedDrive = "";
            Log.Debug(logSourceType, "Clearing Map for drives");
            // Emptying the map means a later StartHttpServer reports "no drive existed" until
            // Initialize has run again.
            if (drives.Count > 0) {
                drives.Clear();
            }
            Log.Debug(logSourceType, "Clearing Map for drives complete");
            if (!isTerminating) {
                IPeerConnection connection = RoutePolicy.GetConnection();
                if (connection != null) {
                    var packet = new ServerCommandPacket(ServerCommandPacket.CommandKind.Value3);
                    packet.DriveLetter = DriveLetter;
                    packet.Success = true;
                    connection.ShutDown(packet, false);
                }
            }
        }

        /// <summary>
        /// The server folder doubles as a done flag: it is deleted as the last step, so a second
        /// call only logs. The lock serialises concurrent Terminate calls, and only Terminate takes
        /// it.
        /// </summary>
        public void Terminate() {
            Log.Debug(logSourceType, "Start Implementation : Terminate");
            try {
                lock (syncLock) {
                    if (Directory.Exists(RcloneSettings.ServerFolder)) {
                        Log.Debug(logSourceType, "Stopping FileChannelServer");
                        // Cancelling first makes in-flight Initialize and startup calls stop at
                        // their next check before processes are killed and the folder is removed.
                        CancelFileTransfer();
                        StopHttpServers(true);
                        Log.Debug(logSourceType, "Cleaning up FileChannelServer. Deregistering with control channel for FileMigration");
                        FileMigrationController.DeregisterControlChannel();
                        Log.Debug(logSourceType, "CleanUp control channel resource for FileMigration");
                        FileMigrationController.CleanUpControlChannelResources();
                        Log.Debug(logSourceType, "Deleting the configuration folder as a part of cleanup");
                        Directory.Delete(RcloneSettings.ServerFolder, true);
                    } else {
                        Log.Debug(logSourceType, "Cleanup logic already called on FileChannelServer");
                    }
                }
            } catch (Exception ex) {
                Log.Error(logSourceType, "Unknown error occurred", ex);
                // Every failure, including a CdmException, is rewrapped as
                // FileTransferUnknownError carrying only the message. The original is kept only in
                // the log.
                throw new CdmException((int)ErrorTypes.FileTransferUnknownError, ex.Message, false);
            } finally {
                Log.Debug(logSourceType, "End Implementation : Terminate");
            }
        }

        /// <summary>
        /// Polls once a second by calling itself until no process with the utility's name remains,
        /// and returns only then. With a limit of 20, it waits 21 times while a process lingers,
        /// kills every such process, resets the counter and starts polling again.
        /// </summary>
        private void CheckRunningRcloneProcess() {
            Log.Debug(logSourceType, "Start Implementation: CheckRunningRcloneProcess");
            var processes = Process.GetProcessesByName(RcloneSettings.ProcessName);
            if (processes != null && processes.Length != 0) {
                Log.Debug(logSourceType, "Rclone process still hasn't exited. Waiting for 1 second!");
                Task.Delay(1000).Wait();
                waitAttempts++;
                if (waitAttempts <= processExitWaitTimeoutInSeconds) {
                    CheckRunningRcloneProcess();
                } else {
                    Log.Debug(logSourceType, "Waiting 20 seconds complete. Terminating rclone process since it has been started again by other tasks");
                    waitAttempts = 0;
                    KillRcloneProcess();
                    CheckRunningRcloneProcess();
                }
            } else {
                Log.Debug(logSourceType, "No rclone process running.");
            }
            Log.Debug(logSourceType, "End Implementation: CheckRunningRcloneProcess");
        }

        /// <summary>
        /// Cancelling the shared static source makes every IsCancellationRequested check in this
        /// class return true from then on.
        /// </summary>
        private void CancelFileTransfer() {
            Log.Debug(logSourceType, "Cancelling File Transfer");
            if (cancellationTokenSource != null) {
                cancellationTokenSource.Cancel();
                Log.Debug(logSourceType, "File Transfer Cancelled");
            }
        }

        private void KillRcloneProcess() {
            Log.Debug(logSourceType, "Start Implementation : KillRcloneProcess");
            var processes = Process.GetProcessesByName(RcloneSettings.ProcessName);
            if (processes != null) {
                if (processes.Length != 0) {
                    foreach (var process in processes) {
                        // Processes that have already exited are skipped, because Kill on them
                        // throws.
                        if (!process.HasExited) {
                            process.Kill();
                        }
                    }
                }
            }
            Log.Debug(logSourceType, "End Implementation : KillRcloneProcess");
        }

        /// <summary>
        /// When isRestart is false, a new port is assigned, and success or failure is reported to
        /// the peer. A restart reuses the current port, sends no packets and hands back the new
        /// process through serverProcess. On cancellation it returns 1, which is not a port, with
        /// serverProcess null.
        /// </summary>
        private int HttpServerStartUpForDrive(bool isRestart, out Process serverProcess, char driveLetter, string driveEntity, string password, string ipAddress, string filterRules, string dirCacheTime = null) {
            Log.DebugFormat(logSourceType, "Start Implementation : HttpServerStartUpForDrive. driveLetter: {0}, driveentity: {1}, isRestart: {2}, dirCacheTime: {3}", driveLetter, driveEntity, isRestart, dirCacheTime);
            try {
                if (cancellationToken.IsCancellationRequested) {
                    Log.Debug(logSourceType, "Cancellation requested : Skipping HttpServerStartUpForDrive");
                    serverProcess = null;
                    return 1;
                }
                // When filterRules is null, no filter file is written and --filter-from is left
                // out of the arguments. All drives share one filter file path, so each start
                // overwrites the previous rules.
                if (filterRules != null) {
                    if (File.Exists(RcloneSettings.ServerFilterFilePath)) {
                        Log.DebugFormat(logSourceType, "Deleting the filter file <{0}> since it already exists", RcloneSettings.ServerFilterFilePath);
                        File.Delete(RcloneSettings.ServerFilterFilePath);
                    }
                    Log.DebugFormat(logSourceType, "Writing new filter file <{0}>", RcloneSettings.ServerFilterFilePath);
                    File.WriteAllText(RcloneSettings.ServerFilterFilePath, filterRules.Trim());
                    Log.DebugFormat(logSourceType, "Write complete for new filter file <{0}>", RcloneSettings.ServerFilterFilePath);
                }
                // Removing the old per-drive log matters for the wait loop below. That loop treats
                // the log's existence as a sign that the new server has started, so a stale file
                // would end the wait at once.
                if (File.Exists(Path.Combine(RcloneSettings.ServerFolder, string.Format("serverlog{0}.txt", driveLetter)))) {
                    Log.Debug(logSourceType, "Server log file for drive " + driveEntity + " already exists. Deleting it");
                    File.Delete(Path.Combine(RcloneSettings.ServerFolder, string.Format("serverlog{0}.txt", driveLetter)));
                }
                Log.Info(logSourceType, "Starting HTTP server for drive :<" + driveEntity + ">");
                if (!isRestart) {
                    // Only a first start picks a new port from the configured range. A restart
                    // keeps the port the peer was already told.
                    FileChannelPortProvider.Assign(FileChannelPortProvider.Generate(RcloneSettings.MinimumPort, RcloneSettings.MaximumPort));
                    Log.Debug(logSourceType, "Generated ControlChannelPort, FileChannelPort");
                }
                if (cancellationToken.IsCancellationRequested) {
                    Log.Debug(logSourceType, "Cancellation requested : Skipping HttpServerStartUpForDrive");
                    serverProcess = null;
                    return 1;
                }
                // Builds a "serve http" command for oldPcRemote:driveEntity with certificate, key
                // and client-CA paths, a cache time, an optional filter and a per-drive log file.
                // The user name, password and listen address go into environment variables below,
                // not into this string.
                var arguments = string.Concat(new string[] {
                    " serve http --config \"",
                    RcloneSettings.ServerConfigPath,
                    "\" ",
                    oldPcRemote,
                    ":",
                    driveEntity,
                    " --cert \"",
                    RcloneSettings.ServerCertificatePath,
                    "\" --key \"",
                    RcloneSettings.ServerKeyPath,
                    "\" --client-ca \"",
                    RcloneSettings.ClientCaPath,
                    "\" --dir-cache-time ",
                    !string.IsNullOrEmpty(dirCacheTime) ? dirCacheTime : RcloneSettings.DirCacheTime,
                    filterRules != null ? " --filter-from \"" + RcloneSettings.ServerFilterFilePath + "\"" : "",
                    " --log-file=\"",
                    Path.Combine(RcloneSettings.ServerFolder, string.Format("serverlog{0}.txt", driveLetter)),
                    "\" ",
                    RcloneSettings.ExtraArgsOne,
                    " ",
                    RcloneSettings.ExtraArgsTwo
                });
                var port = FileChannelPortProvider.GetPort();
                var portText = port.ToString(CultureInfo.InvariantCulture);
                // An inbound rule for the utility's executable limited to the chosen port and
                // ipAddress. It is added on every call, restarts included.
                var firewallRule = new FirewallRule();
                firewallRule.Name = "Torritix Data Manager File Transfer";
                firewallRule.ApplicationPath = RcloneSettings.ExecutablePath;
                firewallRule.Description = "Torritix Data Manager inbound rule to allow access to file transfer server.";
                firewallRule.Direction = "in";
                firewallRule.Ports = portText;
                firewallRule.Protocol = 6;
                firewallRule.LocalAddresses = ipAddress;
                IPeerConnection connection = RoutePolicy.GetConnection();
                // The rule's remote address is the peer's AddressOfOtherPc when a connection
                // exists, else StringHolder.Text.
                firewallRule.RemoteAddresses = connection == null ? StringHolder.Text : connection.AddressOfOtherPc;
                ((FirewallOptions)new FirewallManager()).AddRule(firewallRule);
                Log.Debug(logSourceType, "Added firewall inbound rule to allow access to file transfer server at port");
                var process = RcloneLauncher.Create(arguments);
                // RCLONE_USER, RCLONE_PASS and RCLONE_ADDR give the server its login and listen
                // address. The address uses the same port the firewall rule opened.
                process.StartInfo.EnvironmentVariables["RCLONE_USER"] = userName;
                process.StartInfo.EnvironmentVariables["RCLONE_PASS"] = password;
                process.StartInfo.EnvironmentVariables["RCLONE_ADDR"] = ipAddress + ":" + FileChannelPortProvider.GetPort().ToString(CultureInfo.InvariantCulture);
                RcloneLauncher.Start(process);
                // Waits one second before recording its id. processId
                // holds only the most recently started server, whichever drive it serves.
                Thread.Sleep(1000);
                processId = process == null ? (int?)null : process.Id;
                Log.Info(logSourceType, string.Format("Process Id for drive <{0}> = <{1}>", driveLetter, processId));
                var serverLogPath = Path.Combine(RcloneSettings.ServerFolder, string.Format("serverlog{0}.txt", driveLetter));
                if (!string.IsNullOrEmpty(serverLogPath)) {
                    // There is no timeout here, but the loop also ends if the utility exits before
                    // it creates its log file.
                    while (!File.Exists(serverLogPath) && !process.HasExited) {
                        Thread.Sleep(100);
                    }
                }
                if (cancellationToken.IsCancellationRequested) {
                    Log.Debug(logSourceType, "Cancellation requested : Skipping HttpServerStartUpForDrive");
                    serverProcess = null;
                    return 1;
                }
                string message;
                // FileShare.ReadWrite is needed because the running server keeps its log open for
                // writing. Opening the file without it fails with a sharing violation.
                using (var reader = new StreamReader(new FileStream(serverLogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.UTF8)) {
                    message = reader.ReadLine();
                    var remainingAttempts = RcloneSettings.ServerLogReadAttempts;
                    // Blank or missing lines are reread once a second. With ServerLogReadAttempts
                    // 5 there are at most 6 reads in all, and then message stays empty or null.
                    while (string.IsNullOrEmpty(message) && remainingAttempts-- > 0) {
                        message = reader.ReadLine();
                        Thread.Sleep(1000);
                    }
                    Log.Info(logSourceType, "Server started. Message: " + message);
                }
                // A null message means the log held no line at all and counts as a failure. The
                // keyword test is case-sensitive.
                if (message == null || message.Contains("Failed") || message.Contains("Error") || message.Contains("Usage")) {
                    var reason = "Server did not start for the drive " + driveEntity + " due to the following error: " + message;
                    // A first start sends the peer a failure packet before throwing. A restart
                    // only throws, and that exception reaches RestartHttpServerForDrive's caller.
                    if (!isRestart) {
                        if (cancellationToken.IsCancellationRequested) {
                            Log.Debug(logSourceType, "Cancellation requested : Skipping HttpServerStartUpForDrive");
                            serverProcess = null;
                            return 1;
                        }
                        IPeerConnection failureConnection = RoutePolicy.GetConnection();
                        if (failureConnection != null) {
                            var packet = new ServerCommandPacket(ServerCommandPacket.CommandKind.Value2);
                            packet.DriveLetter = driveLetter;
                            packet.Success = false;
                            packet.ErrorMessage = reason;
                            failureConnection.ShutDown(packet, false);
                        }
                        if (cancellationToken.IsCancellationRequested) {
                            Log.Debug(logSourceType, "Cancellation requested : Skipping HttpServerStartUpForDrive");
                            serverProcess = null;
                            return 1;
                        }
                        serverProcess = null;
                        Log.Error(logSourceType, "Server start failed for drive <" + driveEntity + ">. Reason: " + reason);
                        throw new CdmException((int)ErrorTypes.FileTransferPc2PcClientOperationFailed, "Failed to start server for drive " + driveEntity, false);
                    }
                    if (cancellationToken.IsCancellationRequested) {
                        Log.Debug(logSourceType, "Cancellation requested : Skipping HttpServerStartUpForDrive");
                        serverProcess = null;
                        return 1;
                    }
                    Log.Debug(logSourceType, "Restart failed for drive <" + driveEntity + ">. Reason : " + reason);
                    serverProcess = null;
                    throw new CdmException((int)ErrorTypes.FileTransferPc2PcClientOperationFailed, "Restart failed for drive " + driveEntity, false);
                }
                Log.Debug(logSourceType, "Server started for drive <" + driveEntity + ">");
                // The tool writes its first log line before it listens: its port is awaited as long
                // as the log was (one try a second).
                for (int attempt = RcloneSettings.ServerLogReadAttempts; attempt > 0 && !PortAccepts(ipAddress, FileChannelPortProvider.GetPort()); attempt--) {
                    Thread.Sleep(1000);
                }
                if (!isRestart) {
                    if (cancellationToken.IsCancellationRequested) {
                        Log.Debug(logSourceType, "Cancellation requested : Skipping HttpServerStartUpForDrive");
                        serverProcess = null;
                        return 1;
                    }
                    // The success packet is how the peer learns the port and password it needs to
                    // connect. Value2 is used for both success and failure packets; only Success
                    // tells them apart.
                    IPeerConnection startupConnection = RoutePolicy.GetConnection();
                    if (startupConnection != null) {
                        var packet = new ServerCommandPacket(ServerCommandPacket.CommandKind.Value2);
                        packet.DriveLetter = driveLetter;
                        packet.Port = FileChannelPortProvider.GetPort();
                        packet.Password = password;
                        packet.Success = true;
                        startupConnection.ShutDown(packet, false);
                    }
                    if (cancellationToken.IsCancellationRequested) {
                        Log.Debug(logSourceType, "Cancellation requested : Skipping HttpServerStartUpForDrive");
                        serverProcess = null;
                        return 1;
                    }
                    if (enableMemoryMonitor) {
                        // Every 5 seconds the task refreshes the process and compares its working
                        // set with MemoryLimitInBytes. Above the limit it restarts the server and
                        // watches the new process. It stops when the watched process exits or the
                        // restart returns null, and an exception thrown by the restart ends the
                        // loop.
                        Task.Run(() => {
                            var watched = process;
                            while (watched != null && !watched.HasExited) {
                                Thread.Sleep(5000);
                                watched.Refresh();
                                if (watched.WorkingSet64 > RcloneSettings.MemoryLimitInBytes) {
                                    watched = RestartHttpServerForDrive(watched, driveLetter, driveEntity, password, ipAddress, filterRules);
                                }
                            }
                        });
                    }
                    // A first start does not hand the process out; only the memory monitor keeps a
                    // reference to it.
                    serverProcess = null;
                    return FileChannelPortProvider.GetPort();
                }
                if (cancellationToken.IsCancellationRequested) {
                    Log.Debug(logSourceType, "Cancellation requested : Skipping HttpServerStartUpForDrive");
                    serverProcess = null;
                    return 1;
                }
                serverProcess = process;
                return FileChannelPortProvider.GetPort();
            } catch (ArgumentException ex) {
                Log.Error(logSourceType, "Argument Exception:", ex);
                // The ArgumentException's message is not carried over; it survives only in the log
                // line above.
                throw new CdmException((int)ErrorTypes.FileTransferInvalidOperation, false);
            } catch (CdmException ex) {
                Log.Error(logSourceType, "CDM Exception", ex);
                throw;
            } catch (Exception ex) {
                Log.Error(logSourceType, "Unknown Exception:", ex);
                throw;
            } finally {
                Log.Debug(logSourceType, "End Implementation : HttpServerStartUpForDrive");
            }
        }

        [ExcludeFromCodeCoverage]
        public Process RestartHttpServerForDrive(Process serverProcess, char driveLetter, string driveEntity, string password, string ipAddress, string filterRules) {
            if (cancellationToken.IsCancellationRequested) {
                Log.Debug(logSourceType, "Cancellation requested : Skipping RestartHttpServerForDrive");
                return null;
            }
            Log.Debug(logSourceType, "Try killing current server process with id: " + (serverProcess == null ? null : serverProcess.Id.ToString(CultureInfo.InvariantCulture)) + " for server restart");
            if (serverProcess != null) {
                // Kill is followed by WaitForExit so the new server does not start while the old
                // one still holds the port.
                serverProcess.Kill();
            }
            // The wait covers only this server process, so other drives served at the same time
            // keep running.
            if (serverProcess != null) {
                serverProcess.WaitForExit();
            }
            Log.Debug(logSourceType, "Current server process with id: " + (serverProcess == null ? null : serverProcess.Id.ToString(CultureInfo.InvariantCulture)) + " killed successfully for server restart");
            Process newProcess;
            HttpServerStartUpForDrive(true, out newProcess, driveLetter, driveEntity, password, ipAddress, filterRules, StringHolder.Text);
            // Keeps processId pointing at the replacement process.
            processId = newProcess == null ? (int?)null : newProcess.Id;
            return newProcess;
        }
    

        /// <summary>
        /// Returns true as soon as a TCP connection to ipAddress:port succeeds and false on a
        /// SocketException, such as a refused connection. Other exceptions, for example from an
        /// out-of-range port, propagate to the caller. The connection is closed right away by the
        /// using block.
        /// </summary>
        private static bool PortAccepts(string ipAddress, int port) {
            try {
                using (var client = new System.Net.Sockets.TcpClient()) {
                    client.Connect(ipAddress, port);
                    return true;
                }
            }
            catch (System.Net.Sockets.SocketException) {
                return false;
            }
        }
    }
}
