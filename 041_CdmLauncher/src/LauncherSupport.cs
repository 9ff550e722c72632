namespace CdmLauncher
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Reflection;
    using MessageRouting;

    /// <summary>Prepares the process before anything else runs: relative paths resolve beside the exe.</summary>
    internal static class RuntimeInitializer
    {
        public static void Initialize()
        {
            Directory.SetCurrentDirectory(CommonPaths.GetExecutableDirectory());
        }
    }

    /// <summary>Keeps the machine awake while the CDM runs (Windows only: elsewhere the call fails and is logged nowhere).</summary>
    internal static class ResourceGuard
    {
        public static void Start()
        {
            try
            {
                IxviDex.Utility.PreventSleep();
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>Paths the launcher shares with the rest of the CDM.</summary>
    internal static class CommonPaths
    {
        public static string GetExecutableDirectory()
        {
            return Program.GetExecutableDirectory();
        }
    }

    /// <summary>Makes the logger the launcher configured the process-wide default.</summary>
    internal static class SharedLogger
    {
        public static ILogger Current { get; private set; }

        public static void Initialize(ILogger logger)
        {
            Current = logger;
        }
    }

    /// <summary>Hidden name used when an exception has no inner exception (hidden string: never assigned here).</summary>
    internal static class NameHolder
    {
        public static string DefaultName;
    }

    /// <summary>
    /// The launch values. Those the controller reads live in 022's MigrationState (one object);
    /// the launch-only values are kept here.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal sealed class SessionSettings
    {
        public static readonly SessionSettings Instance = new SessionSettings();

        public string Locale { get => MigrationState.Instance.Locale; set => MigrationState.Instance.Locale = value; }
        public string CertificateLocation { get => MigrationState.Instance.CertificateLocation; set => MigrationState.Instance.CertificateLocation = value; }
        public string SecretGuid { get => MigrationState.Instance.SecretGuid; set => MigrationState.Instance.SecretGuid = value; }
        public bool IsDeviceLaunch { get; set; }
        public string Endpoint { get; set; }
        public string FifthArgument { get; set; }
        public bool StatusFlag { get; set; }
        public string ApplicationName { get; set; }
        public string ComponentName { get; set; }
    }

    /// <summary>Checks that the CDM was started by a signed caller; only a device launch asks for it.</summary>
    internal static class AuthenticodeChecker
    {
        public static bool ValidateCaller(bool isDeviceLaunch)
        {
            return !isDeviceLaunch || SignatureValidator.IsParentProcessSigned(isDeviceLaunch);
        }
    }

    /// <summary>Checks that the CDM data folder can be used: full-control ACL on Windows (031's DirectoryAclSetup).</summary>
    internal static class FolderPermissionValidator
    {
        public static bool Validate(string path)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return DirectoryAclSetup.AddDirectoryAcl(path);
            }

            return Stubs.FolderAccess.CanWrite(path);
        }
    }

    /// <summary>Readies a settings JSON file for the key check: clears attributes that keep it from being rewritten.</summary>
    internal static class SettingsFile
    {
        public static void Prepare(string path)
        {
            File.SetAttributes(path, FileAttributes.Normal);
        }
    }

    /// <summary>
    /// System-specific key of the settings files: 035's SettingsFileMigration.MigrateEncryptedSettings, found by name
    /// (the class is not in CalvaDex's build yet; without it the key counts as matching and nothing is re-encrypted).
    /// </summary>
    internal static class SystemKeyManager
    {
        private static bool matching = true;

        public static void LoadSystemKey()
        {
            var type = Type.GetType("Migration.SettingsFileMigration, CalvaDex");
            var method = type?.GetMethod("MigrateEncryptedSettings", BindingFlags.Public | BindingFlags.Static);
            if (method != null)
            {
                matching = (bool)method.Invoke(null, null);
            }
        }

        public static bool IsKeyMatching()
        {
            return matching;
        }
    }

    /// <summary>
    /// Binary extraction: 035's BinaryDeployer.DeployBinaries, found by name (not in CalvaDex's build yet: then nothing is extracted).
    /// </summary>
    internal static class BinaryExtractor
    {
        public static void ExtractBinaries(params object[] dependencies)
        {
            var type = Type.GetType("Migration.BinaryDeployer, CalvaDex");
            var method = type?.GetMethod("DeployBinaries", BindingFlags.Public | BindingFlags.Static);
            if (method == null)
            {
                LoggerRepository.Instance.GetLogger().Warn(typeof(BinaryExtractor), "BinaryDeployer not available: no binaries extracted");
                return;
            }

            method.Invoke(null, dependencies);
        }
    }

    /// <summary>BinaryDeployer's six dependencies (035's file store, transfer, stream, text, file-info and locator services): join with them when 035 builds them.</summary>
    internal sealed class FileStoreDependency { }
    internal sealed class TransferDependency { }
    internal sealed class StreamDependency { }
    internal sealed class TextDependency { }
    internal sealed class FileInfoDependency { }
    internal sealed class LocatorDependency { }

    /// <summary>022's TerminateWorker.HandleTerminate, found by name (the worker is out of CdmController's build until 035 builds terminate).</summary>
    internal static class TerminateHandler
    {
        public static bool HandleTerminate()
        {
            var method = Type.GetType("CdmController.Workers.TerminateWorker, CdmController")?.GetMethod("HandleTerminate", BindingFlags.Public | BindingFlags.Static);
            if (method == null)
            {
                LoggerRepository.Instance.GetLogger().Warn(typeof(TerminateHandler), "TerminateWorker not available: terminate skipped");
                return false;
            }

            method.Invoke(null, null);
            return true;
        }
    }

    /// <summary>Keeps Main alive until the process is ended (CloseApplication or a signal).</summary>
    internal static class ApplicationHost
    {
        private static readonly System.Threading.ManualResetEvent Exit = new System.Threading.ManualResetEvent(false);

        public static void WaitForExit()
        {
            Exit.WaitOne();
        }
    }
}
