/*
 * Starts the launcher process and brings it to the point where it talks to a local websocket
 * server. Main reads the launch mode from the arguments: device (true), non-device (false) or none
 * (null). That mode decides which signature checks run, which folder must be writable and which
 * loggers are registered. It then starts database setup in the background, loads module
 * components, extracts binaries, checks the arguments and opens the socket connection. Finally it
 * blocks in ApplicationHost.WaitForExit. Failures on the main path go through CloseApplication,
 * which ends the process with exit code 0.
 */
namespace CdmLauncher
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading.Tasks;
    using IxviDex.Events;
    using WebSocket4Net;

    [ExcludeFromCodeCoverage]
    internal static partial class Program
    {
        /// <summary>
        /// List of dll that needs to be validated before proceeding with cdm
        /// </summary>
        public static readonly List<string> X86Assemblies = new List<string>
        {
            "x86\\SQLite.Interop.dll",
            "BouncyCastle.Crypto.dll",
            "IxviDex.dll",
            "CdmController.dll",
            "CdmDatabase.dll",
            "CdmMessaging.dll",
            "CalvaDex.dll",
            "CalvaDexController.dll",
            "MimeLio.dll",
            "EntityFramework.dll",
            "Everything32.dll",
            "Everything64.dll",
            "log4net.dll",
            "Microsoft.WindowsAPICodePack.dll",
            "Newtonsoft.Json.dll",
            "SuperSocket.ClientEngine.dll",
            "SuperSocket.Common.dll",
            "SuperSocket.SocketBase.dll",
            "SuperSocket.WebSocket.dll",
            "System.Data.SQLite.dll",
            "System.Data.SQLite.EF6.dll",
            "System.Data.SQLite.Linq.dll",
            "System.Runtime.CompilerServices.Unsafe.dll",
            "Unity.Abstractions.dll",
            "Unity.Container.dll",
            "WebSocket4Net.dll",
        };

        /// <summary>
        /// List of dll that needs to be validated before proceeding with cdm for x64 bit
        /// </summary>
        public static readonly List<string> X64Assemblies = new List<string>
        {
            "x64\\SQLite.Interop.dll",
            "BouncyCastle.Crypto.dll",
            "IxviDex.dll",
            "CdmController.dll",
            "CdmDatabase.dll",
            "CdmMessaging.dll",
            "CalvaDex.dll",
            "CalvaDexController.dll",
            "MimeLio.dll",
            "EntityFramework.dll",
            "Everything32.dll",
            "Everything64.dll",
            "log4net.dll",
            "Microsoft.WindowsAPICodePack.dll",
            "Newtonsoft.Json.dll",
            "SuperSocket.ClientEngine.dll",
            "SuperSocket.Common.dll",
            "SuperSocket.SocketBase.dll",
            "SuperSocket.WebSocket.dll",
            "System.Data.SQLite.dll",
            "System.Data.SQLite.EF6.dll",
            "System.Data.SQLite.Linq.dll",
            "System.Runtime.CompilerServices.Unsafe.dll",
            "Unity.Abstractions.dll",
            "Unity.Container.dll",
            "WebSocket4Net.dll"
        };

        /// <summary>
        /// MethodBase.GetCurrentMethod() runs here inside the static initializer, so DeclaringType
        /// is Program. Every log call in the class passes this value as its source type.
        /// </summary>
        private static readonly Type ClassType = MethodBase.GetCurrentMethod().DeclaringType;

        /// <summary>
        /// Win32 ShowWindow; Main calls it with command 0, which hides the given window.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(IntPtr windowHandle, int command);

        /// <summary>
        /// Static callbacks wired to the AppDomain and to the socket client. They log through
        /// LogManager rather than the logger built in Main.
        /// </summary>
        private static class EventHandlers
        {
            /// <summary>
            /// local logger repository for ApplicationLog
            /// </summary>
            public static ILogger logger { get; set; }

            /// <summary>
            /// An event raised when an exception is thrown that is not handled by the application.
            /// </summary>
            /// <param name="sender">
            /// Sender of the unhandled exception event.
            /// </param>
            /// <param name="e">
            /// Event arguments carrying the unhandled exception.
            /// </param>
            public static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
            {
                // ExceptionObject.ToString() puts the type, message and stack trace into one fatal
                // entry. The handler only logs and does not stop the runtime from ending the
                // process.
                LogManager.Instance.GetLogger().Fatal(ClassType, "CDM CRASHED DUE TO UNCAUGHT EXCEPTION.", e.ExceptionObject.ToString());
            }

            /// <summary>
            /// Close App event initiated when user clicked on Close CDM button. Event is initiated by CP
            /// </summary>
            /// <param name="sender">instance of ws</param>
            /// <param name="e">instance of app close message</param>
            public static void OnAppClose(object sender, AppCloseEventArgs e)
            {
                LogManager.Instance.GetLogger().Debug(ClassType, "Executed Close App Event for CDM.");

                // Only the message "terminate", in any letter case, closes the application. Any
                // other close message is logged at debug level and then ignored.
                if (e.Message.Equals("terminate", StringComparison.InvariantCultureIgnoreCase))
                {
                    LogManager.Instance.GetLogger().Debug(ClassType, "Close App Event Message is " + e.Message);
                    // Closing goes through the shared CloseApplication, so this path ends with
                    // Environment.Exit(0) like every other exit.
                    Program.CloseApplication(LogManager.Instance.GetLogger());
                }
            }
        }

        /// <summary>
        /// Returns the directory of the executing assembly.
        /// </summary>
        /// <returns>
        /// Directory path of the executable.
        /// </returns>
        public static string GetExecutableDirectory()
        {
            return Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path));
        }

        /// <summary>
        /// Entry Point of the Application
        /// </summary>
        /// <param name="args">
        /// The arguments passed to the application.
        /// </param>
        [STAThread]
        public static void Main(string[] args)
        {
            // These two calls run before the window is hidden, before any argument is read and
            // before any logger exists.
            RuntimeInitializer.Initialize();
            ResourceGuard.Start();

            // A failure while hiding the console window is swallowed, so startup goes on with the
            // window visible.
            try
            {
                var windowHidden = ShowWindow(Process.GetCurrentProcess().MainWindowHandle, 0);
            }
            catch
            {
            }

            // The mode must be known first, because the logger layout, DLL validation and folder
            // choice all depend on it.
            bool? parsedFlag = ParseLaunchFlag(args);
            var loggingLibrary = "log4net.dll";
            // The logging library is the one file checked before any logger is built. If its
            // signature is invalid, Main returns without writing anything, because nothing is set
            // up yet to log with.
            if (!SignatureVerifier.Verify(Path.Combine(GetExecutableDirectory(), loggingLibrary), SignatureCheck.Default).IsValid)
            {
                return;
            }

            // Loggers are built before ValidateDlls runs, so a failed signature on any other DLL
            // can still be written to the log.
            ILogger log = ConfigureLoggers(parsedFlag);
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            log.InfoFormat(ClassType, "The version of the currently executing assembly is: {0}", version.ToString());

            // GetValueOrDefault is true only for a device launch. A null mode counts as false
            // here, so full DLL validation is skipped for both non-device and unknown launches.
            if (parsedFlag.GetValueOrDefault())
            {
                if (!ValidateDlls(log))
                {
                    return;
                }
            }

            var folderValid = true;
            // This branch is taken for a device launch only. A false mode and a missing mode both
            // fall into the else branch and check the other ProgramData folder.
            if (parsedFlag.HasValue && parsedFlag.GetValueOrDefault())
            {
                folderValid = FolderPermissionValidator.Validate(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist\\Client\\CDM"));
            }
            else
            {
                folderValid = FolderPermissionValidator.Validate(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DDA"));
            }

            // CloseApplication calls Environment.Exit, so nothing below runs when the folder check
            // fails. This exit also happens before OnProcessExit is subscribed on the next line.
            if (!folderValid)
            {
                CloseApplication(log);
            }

            // From here on, any exit, including Environment.Exit inside CloseApplication, runs
            // TerminateHandler.HandleTerminate.
            AppDomain.CurrentDomain.ProcessExit += OnProcessExit;

            SharedLogger.Initialize(log);
            AppDomain.CurrentDomain.UnhandledException += EventHandlers.OnUnhandledException;

            // Builds a separate array used only for logging, so args itself is left unchanged for
            // validation and connection.
            string[] maskedArgs = Array.ConvertAll(args, item => item.Clone().ToString());
            if (maskedArgs.Length > 1)
            {
                // The second argument is the certificate path. In the logged copy it is wrapped in
                // angle brackets, so "C:\a.pfx" is written as "<C:\a.pfx>".
                maskedArgs[1] = "<" + maskedArgs[1] + ">";
            }

            log.InfoFormat(ClassType, "Starting CDM. Args: Locale: {0}", string.Join(" , ", maskedArgs));
            // Forces Program's static initializers to have run. The runtime runs a type
            // initializer at most once, so repeating this call has no further effect.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(MethodBase.GetCurrentMethod().DeclaringType.TypeHandle);

            // This task is not awaited, so database setup runs alongside module loading and binary
            // extraction. If it throws, the task closes the whole process rather than returning
            // the error to Main.
            Task databaseTask = Task.Run(() =>
            {
                try
                {
                    log.Info(ClassType, "Initializing database");
                    DatabaseInitializer.Initialize(parsedFlag.GetValueOrDefault());
                }
                catch (Exception e)
                {
                    log.Fatal(ClassType, "Exceptions: " + e.Message + " " + (e.InnerException == null ? NameHolder.DefaultName : e.InnerException.Message));
                    CloseApplication(log);
                }
            });

            /// Initialise modules
            InitializeModules(new[] { string.Empty, "Migration" }, log);

            /// Extracting all the required binaries for the CDM
            log.Info(ClassType, "Calling Extract Binaries");
            // Each dependency object is created new for this call and passed to the extractor.
            BinaryExtractor.ExtractBinaries(new FileStoreDependency(), new TransferDependency(), new StreamDependency(), new TextDependency(), new FileInfoDependency(), new LocatorDependency());

            /// Add exception storing as a part of the
            /// application log.
            try
            {
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat(ClassType, "Got arguments {0}", string.Join(" , ", maskedArgs));
                }

                // Validation and connection run only when the mode parsed, that is, when at least
                // five arguments were received. With fewer, the input is logged as an error, but
                // the settings files and key check below still run.
                if (parsedFlag.HasValue)
                {
                    SessionSettings.Instance.IsDeviceLaunch = parsedFlag.GetValueOrDefault();
                    // ValidateArguments throws ArgumentException on the first bad argument. The
                    // catch below logs it as fatal and exits, so ConnectToServer only runs with
                    // arguments that passed.
                    ValidateArguments(args, log);
                    log.Info(ClassType, "Correct number of args. Connecting");
                    ConnectToServer(args, log);
                }
                else
                {
                    log.Error(ClassType, "Invalid input as " + string.Join(", ", maskedArgs));
                }

                // Each settings file is prepared only if it exists next to the executable. Either
                // file, both or neither may be present.
                if (File.Exists(Path.Combine(CommonPaths.GetExecutableDirectory(), "SettingsInfo.json")))
                {
                    SettingsFile.Prepare(Path.Combine(CommonPaths.GetExecutableDirectory(), "SettingsInfo.json"));
                }

                if (File.Exists(Path.Combine(CommonPaths.GetExecutableDirectory(), "SettingsExport.json")))
                {
                    SettingsFile.Prepare(Path.Combine(CommonPaths.GetExecutableDirectory(), "SettingsExport.json"));
                }

                /// Get System specific key and compare
                /// with the key that has been used to
                /// encrypt for SettingsInfo.json
                SystemKeyManager.LoadSystemKey();

                // On a mismatch, an error with failure code 2977 and an instruction to delete both
                // JSON files is sent through the connection notifier. Startup then goes on to
                // WaitForExit.
                if (!SystemKeyManager.IsKeyMatching())
                {
                    log.InfoFormat(ClassType, "System-specific key does not match the key for encrypted file. Sending error details", new object[0]);
                    var details = new CdmMessaging.Error.Details
                    {
                        Description = "Delete SettingsInfo and SettingsExport JSON files",
                        FailureCode = 2977,
                    };
                    MessageRouting.ConnectionStatusNotifier.Instance.SendMessage(details, 2977, null, false);
                }
            }
            catch (Exception e)
            {
                // A missing inner exception is reported using NameHolder.DefaultName in place of
                // its message.
                log.Fatal(ClassType, "Exceptions: " + e.Message + " " + (e.InnerException == null ? NameHolder.DefaultName : e.InnerException.Message));
                CloseApplication(log);
            }

            // Blocks the main thread. After this point the process is driven by the socket client,
            // the background task and the exit handlers.
            ApplicationHost.WaitForExit();
        }

        /// <summary>
        /// Method to validate the Authenticode Signature of the binaries required for CDM Application
        /// </summary>
        /// <param name="logger">
        /// Instance of logger.
        /// </param>
        /// <returns>
        /// True If all the binaries are Authenticode Signed else False.
        /// </returns>
        public static bool ValidateDlls(ILogger logger)
        {
            // The list is chosen by process bitness. The two lists hold the same 26 entries in the
            // same order and differ only in the first one, the SQLite interop DLL under x86 or
            // x64.
            logger.Info(ClassType, "Started Dll validation");
            var directory = GetExecutableDirectory();

            if (!Environment.Is64BitProcess)
            {
                // Checking stops at the first DLL whose signature fails. Only that path and its
                // verification result are logged, so later files are never checked.
                foreach (var assemblyName in X86Assemblies)
                {
                    var assemblyPath = Path.Combine(directory, assemblyName);
                    var result = SignatureVerifier.Verify(assemblyPath, SignatureCheck.Default);
                    if (!result.IsValid)
                    {
                        logger.ErrorFormat(ClassType, "Authenticode Signature failed for :{0} Signer Details:{1}", assemblyPath, result);
                        // Main returns as soon as this is false, before folder checks, database
                        // setup or connection.
                        return false;
                    }
                }
            }
            else
            {
                foreach (var assemblyName in X64Assemblies)
                {
                    var assemblyPath = Path.Combine(directory, assemblyName);
                    var result = SignatureVerifier.Verify(assemblyPath, SignatureCheck.Default);
                    if (!result.IsValid)
                    {
                        logger.ErrorFormat(ClassType, "Authenticode Signature failed for :{0} Signer Details:{1}", assemblyPath, result);
                        return false;
                    }
                }
            }

            // Reached only when every listed file passed SignatureVerifier with the default check.
            logger.Info(ClassType, "Dll validation completed");
            return true;
        }

        /// <summary>
        /// Terminate worker process when CDMGUI application is closed or crashed.
        /// </summary>
        /// <param name="sender">
        /// Sender of event.
        /// </param>
        /// <param name="e">
        /// Event arguments.
        /// </param>
        private static void OnProcessExit(object sender, EventArgs e)
        {
            // Runs on every exit once subscribed, whether Main returns, CloseApplication calls
            // Environment.Exit, or the runtime shuts down.
            TerminateHandler.HandleTerminate();
        }

        /// <summary>
        /// Validate commandline arguments received from supportassist.
        /// </summary>
        /// <param name="args">Commandline Arguments received.</param>
        /// <param name="logger">Instance of logger.</param>
        private static void ValidateArguments(string[] args, ILogger logger)
        {
            // The checks run in this order, and each throws ArgumentException on failure. An
            // endpoint error therefore hides any GUID or certificate error. All four indexed
            // arguments must exist, which holds because Main only gets here with five or more.
            ValidateIpAndPort(args, logger);
            ValidateGuid(args);
            ValidateCertificate(args, logger);
        }

        /// <summary>
        /// Validate Certificate Authenticity.
        /// </summary>
        /// <param name="args">Commandline Arguments Received.</param>
        /// <param name="logger">Instance of logger.</param>
        private static void ValidateCertificate(string[] args, ILogger logger)
        {
            try
            {
                // Leading and trailing spaces are trimmed before the file check. The ".pfx" suffix
                // must match case exactly, so "cert.PFX" is rejected.
                var pfxPath = args[1].Trim();
                if (!(File.Exists(pfxPath) && pfxPath.EndsWith(".pfx", StringComparison.InvariantCulture)))
                {
                    throw new ArgumentException("Invalid PFX (file not found / not valid certificate)");
                }

                /// No password used for PFX.
                var pfxChildPassword = string.Empty;

                /// Read the PFX into the collection
                var certCollection = new X509Certificate2Collection();
                // Import uses an empty password, and PersistKeySet keeps any private key in the
                // key store after import.
                certCollection.Import(pfxPath, pfxChildPassword, X509KeyStorageFlags.PersistKeySet);
                // The simple name of the first certificate in the file must equal the local host
                // name. The != comparison is ordinal, so "HOST" and "host" do not match.
                if (certCollection[0].GetNameInfo(X509NameType.SimpleName, false) != Dns.GetHostName())
                {
                    throw new ArgumentException("Invalid PFX (CN does not match)");
                }
            }
            catch (ArgumentException)
            {
                // Validation failures pass up unchanged to the caller. Any other exception, such
                // as a failed import, is logged here first and then rethrown.
                throw;
            }
            catch (Exception e)
            {
                logger.Error(ClassType, "Caught exception in ValidateCertificate", e);
                throw;
            }
        }

        /// <summary>
        /// Validate the GUID received in the commandline argument
        /// </summary>
        /// <param name="args">Commandline argument received.</param>
        private static void ValidateGuid(string[] args)
        {
            var sessionGuid = Guid.Empty;
            // Any format Guid.TryParse accepts passes. The parsed value is not kept;
            // SetConnectionDetails later stores the raw string.
            if (!Guid.TryParse(args[3], out sessionGuid))
            {
                throw new ArgumentException("Invalid GUID -" + args[3]);
            }
        }

        /// <summary>
        /// Validate IP address and Port received in the commandline argument.
        /// </summary>
        /// <param name="args">Commandline argument received.</param>
        /// <param name="logger">Instance of logger.</param>
        private static void ValidateIpAndPort(string[] args, ILogger logger)
        {
            var ipAndPort = args[2];
            var separators = new char[1];
            separators[0] = ':';
            var ipAndPortArr = ipAndPort.Split(separators);

            /// Check if the length is 2 and second entry is an
            /// int and first entry is "127.0.0.1" or "localhost"
            if (ipAndPortArr.Count() == 2)
            {
                // Only these two loopback spellings are accepted, after trimming. Any other host
                // name or address fails.
                if ((ipAndPortArr[0].Trim() == "127.0.0.1") || ipAndPortArr[0].Trim() == "localhost")
                {
                    // Any text int.TryParse accepts counts as a port, including 0 and negative
                    // numbers. No range check is made.
                    if (int.TryParse(ipAndPortArr[1].Trim(), out int port))
                    {
                        logger.InfoFormat(ClassType, "Got {0} : <!{1}!> ", ipAndPortArr[0], port);
                        return;
                    }
                }
            }

            // Reached on every path that did not return above, so a wrong part count, a
            // non-loopback host or a non-numeric port all end with the same exception.
            throw new ArgumentException("Invalid IP address/port - " + args[2]);
        }

        /// <summary>
        /// Establishes the websocket connection with CP using the address received in the arguments.
        /// </summary>
        /// <param name="args">Commandline Arguments received.</param>
        /// <param name="logger">Instance of logger.</param>
        public static void ConnectToServer(string[] args, ILogger logger)
        {
            /// Assign the values received in the arguments
            /// to the session settings.
            SetConnectionDetails(args);

            /// Authenticode check will be done only if CDM is launched from device end.
            if (!AuthenticodeChecker.ValidateCaller(SessionSettings.Instance.IsDeviceLaunch))
            {
                // On failure the method returns without connecting, but Main does not close. It
                // carries on to the settings files and WaitForExit.
                logger.Error(ClassType, "Authenticode validation failed");
                return;
            }

            logger.Info(ClassType, "Checking database initialized.");
            // Database setup also runs on the background task started in Main. Here it is called
            // again on the main thread before the socket client is created.
            DatabaseInitializer.Initialize(SessionSettings.Instance.IsDeviceLaunch);

            logger.Info(ClassType, "Creating socket client");
            var socketClient = new MessageRouting.CdmClient("wss://" + SessionSettings.Instance.Endpoint + "/", "basic", WebSocketVersion.Rfc6455);
            SharedLogger.Initialize(logger);
            ((MessageRouting.IWebSocketClient)socketClient).AppClosed += EventHandlers.OnAppClose;

            logger.Info(ClassType, "Creating socket client");
            // The close handler is attached before Connect, so a terminate message that arrives
            // right after connecting is still handled.
            socketClient.Connect();
        }

        /// <summary>
        /// Initializes the controller, validators, workers, error codes
        /// and ack processors of each module.
        /// </summary>
        /// <param name="moduleNames">Names of the modules to initialize.</param>
        /// <param name="logger">Instance of logger.</param>
        private static void InitializeModules(string[] moduleNames, ILogger logger)
        {
            // Main passes an empty name for the common module and "Migration". For each module the
            // steps run in this fixed order: controller, validators, workers, error codes, ack
            // processors.
            foreach (var moduleName in moduleNames)
            {
                logger.InfoFormat(ClassType, "Initializing module for {0}", moduleName);
                InitializeControllerModule(moduleName, logger);
                logger.InfoFormat(ClassType, "Completed initializing for {0}", moduleName);
                logger.InfoFormat(ClassType, "Initializing Validators for {0}", moduleName);
                InitializeValidators(moduleName, logger);
                logger.InfoFormat(ClassType, "Completed Validators for {0}", moduleName);
                logger.InfoFormat(ClassType, "Initializing Workers for  {0}", moduleName);
                InitializeWorkers(moduleName, logger);
                logger.InfoFormat(ClassType, "Completed Workers for {0}", moduleName);
                logger.InfoFormat(ClassType, "Initializing ErrorCode for {0}", moduleName);
                // An exception from any of these steps is not caught here. It passes to Main,
                // where no handler surrounds this call.
                LoadErrorCodes(moduleName);
                logger.InfoFormat(ClassType, "Completed ErrorCode for {0}", moduleName);
                logger.InfoFormat(ClassType, "Initializing AckProcessors for {0}", moduleName);
                InitializeAckProcessors(moduleName, logger);
                logger.InfoFormat(ClassType, "Completed AckProcessors for {0}", moduleName);
            }
        }

        /// <summary>
        /// Method that sets the session settings with the values received from the Arguments
        /// </summary>
        /// <param name="args">Commandline Arguments Received</param>
        private static void SetConnectionDetails(string[] args)
        {
            // Arguments are positional: locale, certificate path, endpoint, GUID, and a fifth
            // value stored unchanged. The caller must have already checked there are at least
            // five.
            SessionSettings.Instance.Locale = args[0];
            SessionSettings.Instance.CertificateLocation = args[1];
            SessionSettings.Instance.Endpoint = args[2];
            SessionSettings.Instance.SecretGuid = args[3];
            SessionSettings.Instance.FifthArgument = args[4];
            SessionSettings.Instance.StatusFlag = false;
            SessionSettings.Instance.ApplicationName = "CDM";
            SessionSettings.Instance.ComponentName = "Core";
        }

        private static void CloseApplication(ILogger logger)
        {
            // The null-conditional call lets this work before any logger exists.
            logger?.Info(ClassType, "Closing Application.");

            /// Terminate CDM.exe process.
            var currentProcess = Process.GetCurrentProcess();
            if (currentProcess != null)
            {
                // ProcessManager.KillAllProcesses runs before the process exits.
                ProcessManager.KillAllProcesses();
            }

            // The exit code is 0 on every close path, including the failure paths. Exit also
            // raises ProcessExit, so OnProcessExit runs if it has been subscribed.
            Environment.Exit(0);
        }

        /// <summary>
        /// Validate and dynamically load ErrorCode assembly
        /// </summary>
        /// <param name="moduleName">Module Name</param>
        private static void LoadErrorCodes(string moduleName)
        {
            // An empty module name maps to assembly "IxviDex" and type
            // "IxviDex.Exceptions.CommonErrorCodes". "Migration" maps to
            // "CalvaDex.Exceptions.MigrationErrorCodes".
            if (string.IsNullOrEmpty(moduleName))
            {
                // The empty name is turned into "Common" so it can select the assembly below and
                // also become part of the type name.
                moduleName = "Common";
            }

            var errorCodeAssembly = Assembly.Load(moduleName == "Common" ? "IxviDex" : "CalvaDex");
            // An instance of the error-code type is created through reflection, which runs that
            // type's constructors. If the type is not found, GetType returns null and
            // CreateInstance throws.
            object errorCodes = Activator.CreateInstance(errorCodeAssembly.GetType(string.Concat(new[] { errorCodeAssembly.GetName().Name, ".Exceptions.", moduleName, "ErrorCodes" })));
        }

        /// <summary>
        /// Registers the loggers for the launch mode and returns the main logger.
        /// </summary>
        /// <param name="isDeviceLaunch">Launch mode parsed from the arguments.</param>
        /// <returns>The main logger.</returns>
        private static ILogger ConfigureLoggers(bool? isDeviceLaunch)
        {
            var commonData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var clientLogs = commonData + "\\SupportAssist\\Client\\CDM\\logs";
            var clientLocalLogs = commonData + "\\SupportAssist\\Client\\CDM\\LocalLogs";

            // A device launch registers eight loggers under the client logs and local-logs
            // folders. A non-device launch registers six, with the ThisPC files under the second
            // ProgramData folder. A missing mode registers only two.
            if (isDeviceLaunch.HasValue && isDeviceLaunch.GetValueOrDefault())
            {
                // Within each branch, every UnMaskedLoggerKey and NewPCLoggerKey names a logger
                // registered in that same branch, for example CdmThisPC pointing to
                // LocalCdmThisPC.
                LoggerRepository.Instance.Loggers.Add("CdmThisPC", new Logger(new LoggerSettings { AppenderName = "Cdm", UnMaskedLoggerKey = "LocalCdmThisPC", FileName = "ThisPC", LogDirectory = clientLogs, FolderName = "ThisPC", MaskLog = true, IsPrimary = true }));
                LoggerRepository.Instance.Loggers.Add("CdmOtherPC", new Logger(new LoggerSettings { AppenderName = "Cdm", UnMaskedLoggerKey = "LocalCdmOtherPC", FileName = "OtherPC", LogDirectory = clientLogs, FolderName = "OtherPC", MaskLog = true, IsPrimary = false }));
                LoggerRepository.Instance.Loggers.Add("CdmAuditThisPC", new Logger(new LoggerSettings { AppenderName = "CdmAudit", FileName = "CdmAuditThisPC", LogDirectory = clientLogs, FolderName = "ThisPC", MaskLog = true, IsPrimary = false }));
                LoggerRepository.Instance.Loggers.Add("CdmAuditOtherPC", new Logger(new LoggerSettings { AppenderName = "CdmAudit", FileName = "CdmAuditOtherPC", LogDirectory = clientLogs, FolderName = "OtherPC", MaskLog = true, IsPrimary = false }));
                LoggerRepository.Instance.Loggers.Add("FileTransfer", new Logger(new LoggerSettings { AppenderName = "FileTransfer", FileName = "FileTransfer", LogDirectory = commonData + "\\SupportAssist\\Client\\CDM", FolderName = "LocalLogs", MaskLog = false, IsPrimary = false }));
                LoggerRepository.Instance.Loggers.Add("LocalCdmThisPC", new Logger(new LoggerSettings { AppenderName = "LocalCdm", FileName = "LocalCdmThisPC", LogDirectory = clientLocalLogs, FolderName = "ThisPC", MaskLog = false, IsPrimary = true, LogInNewPC = true, NewPCLoggerKey = "LocalCdmOtherPC" }));
                LoggerRepository.Instance.Loggers.Add("LocalCdmOtherPC", new Logger(new LoggerSettings { AppenderName = "LocalCdm", FileName = "LocalCdmOtherPC", LogDirectory = clientLocalLogs, FolderName = "OtherPC", MaskLog = false, IsPrimary = true }));
                LoggerRepository.Instance.Loggers.Add("CdmReport", new Logger(new LoggerSettings { AppenderName = "CdmReport", FileName = "CdmReport", LogDirectory = clientLogs, FolderName = "ThisPC", MaskLog = true, IsPrimary = false }));
            }
            else if (isDeviceLaunch.HasValue)
            {
                var ddaLogs = commonData + "\\DDA\\logs";
                // In the non-device layout the ThisPC loggers write under the second ProgramData
                // folder, while the OtherPC loggers write under the client folders with rolling
                // turned off.
                LoggerRepository.Instance.Loggers.Add("CdmThisPC", new Logger(new LoggerSettings { AppenderName = "Cdm", UnMaskedLoggerKey = "LocalCdmThisPC", FileName = "ThisPC", LogDirectory = ddaLogs, FolderName = "ThisPC", MaskLog = false, IsPrimary = true, LogInNewPC = true, NewPCLoggerKey = "CdmOtherPC" }));
                LoggerRepository.Instance.Loggers.Add("CdmAuditThisPC", new Logger(new LoggerSettings { AppenderName = "CdmAudit", FileName = "CdmAuditThisPC", LogDirectory = ddaLogs, FolderName = "ThisPC", MaskLog = true, IsPrimary = false, LogInNewPC = true, NewPCLoggerKey = "CdmAuditOtherPC" }));
                LoggerRepository.Instance.Loggers.Add("CdmOtherPC", new Logger(new LoggerSettings { AppenderName = "Cdm", UnMaskedLoggerKey = "LocalCdmOtherPC", FileName = "OtherPC", LogDirectory = clientLogs, FolderName = "OtherPC", MaskLog = true, IsPrimary = false, IsRolling = false }));
                LoggerRepository.Instance.Loggers.Add("CdmAuditOtherPC", new Logger(new LoggerSettings { AppenderName = "CdmAudit", FileName = "CdmAuditOtherPC", LogDirectory = clientLogs, FolderName = "OtherPC", MaskLog = true, IsPrimary = false, IsRolling = false }));
                LoggerRepository.Instance.Loggers.Add("LocalCdmThisPC", new Logger(new LoggerSettings { AppenderName = "LocalCdm", FileName = "LocalCdmThisPC", LogDirectory = commonData + "\\DDA\\LocalLogs", FolderName = "ThisPC", MaskLog = false, IsPrimary = true, LogInNewPC = true, NewPCLoggerKey = "LocalCdmOtherPC", IsRolling = false }));
                LoggerRepository.Instance.Loggers.Add("LocalCdmOtherPC", new Logger(new LoggerSettings { AppenderName = "LocalCdm", FileName = "LocalCdmOtherPC", LogDirectory = clientLocalLogs, FolderName = "OtherPC", MaskLog = false, IsPrimary = false, IsRolling = false }));
            }
            else
            {
                LoggerRepository.Instance.Loggers.Add("CdmThisPC", new Logger(new LoggerSettings { AppenderName = "Cdm", UnMaskedLoggerKey = "LocalCdmThisPC", FileName = "ThisPC", LogDirectory = clientLogs, FolderName = "ThisPC", MaskLog = true, IsPrimary = true }));
                LoggerRepository.Instance.Loggers.Add("LocalCdmThisPC", new Logger(new LoggerSettings { AppenderName = "LocalCdm", FileName = "LocalCdmThisPC", LogDirectory = clientLocalLogs, FolderName = "ThisPC", MaskLog = false, IsPrimary = true }));
            }

            // "CdmThisPC" is registered in all three branches, so this lookup always names a
            // registered logger.
            return LoggerRepository.Instance.GetLogger("CdmThisPC");
        }

        /// <summary>
        /// Parses the launch mode from the commandline arguments.
        /// </summary>
        /// <param name="args">
        /// commandline Arguments received.
        /// </param>
        /// <returns>
        /// True when launched from the device end, false when the sixth argument is "false",
        /// null when too few arguments were received.
        /// </returns>
        private static bool? ParseLaunchFlag(string[] args)
        {
            // Fewer than five arguments, or a null array, gives null, which Main treats as invalid
            // input. Exactly five gives true.
            if ((args != null) && (args.Length >= 5))
            {
                if (args != null && args.Length >= 6)
                {
                    // A sixth argument turns off device mode only when it reads "false" in any
                    // letter case. For example, "False" gives false, while "no" or "0" gives true.
                    return args[5].ToUpper(CultureInfo.InvariantCulture) != "FALSE";
                }

                return true;
            }

            bool? result = null;
            return result;
        }
    }
}
