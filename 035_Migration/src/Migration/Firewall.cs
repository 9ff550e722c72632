namespace Migration
{
    using System;
    using System.Diagnostics;
    using System.Globalization;

    /// <summary>Windows firewall rules of the migration.</summary>
    public interface FirewallOptions
    {
        void AddRule(FirewallRule rule);
    }

    /// <summary>
    /// Adds inbound rules through netsh advfirewall. Windows-only: elsewhere the tool is missing and
    /// the failure is logged.
    /// </summary>
    public sealed class FirewallManager : FirewallOptions
    {
        private static readonly Type LogSource = typeof(FirewallManager);

        public void AddRule(FirewallRule rule)
        {
            var arguments = string.Format(
                CultureInfo.InvariantCulture,
                "advfirewall firewall add rule name=\"{0}\" dir={1} action=allow protocol={2} localport={3} remoteip={4} description=\"{5}\"",
                rule.Name,
                rule.Direction,
                rule.Protocol == 17 ? "UDP" : "TCP",
                rule.Ports,
                string.IsNullOrEmpty(rule.RemoteAddresses) ? "any" : rule.RemoteAddresses,
                rule.Description);
            try
            {
                using (var process = Process.Start(new ProcessStartInfo("netsh", arguments) { UseShellExecute = false, CreateNoWindow = true }))
                {
                    process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.GetLogger(null).Warn(LogSource, "AddRule - could not add firewall rule " + rule.Name, ex);
            }
        }
    }

    /// <summary>Compile-time switches of the migration engine, read from the program's settings.</summary>
    public static class ConditionalCompilationFlags
    {
        public static bool AUTO_DATE_CHANGE_ENABLED
        {
            get { return ConfigReader.GetBool("AutoDateChangeEnabled"); }
        }
    }

    /// <summary>The file channel port the other PC announced during pairing (read by the file transfer).</summary>
    public static class IpComms
    {
        public static int FileChannelPeerPort { get; private set; }

        public static void startFileSynchronizationClientSendListener(int port)
        {
            FileChannelPeerPort = port;
        }
    }
}
