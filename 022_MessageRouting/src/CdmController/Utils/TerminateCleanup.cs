using System;
using System.Diagnostics;
using MessageRouting;

namespace CdmController.Utils
{
    /// <summary>One step of the terminate cleanup.</summary>
    public interface ICleanupStep
    {
        void Run();
    }

    /// <summary>Runs the terminate cleanup steps in the order given.</summary>
    public static class CleanUp
    {
        public static void ProcessCleanup(params ICleanupStep[] steps)
        {
            foreach (var step in steps)
            {
                step.Run();
            }
        }
    }

    /// <summary>Forgets the migration this CDM took part in.</summary>
    public sealed class TransferCleanupStep : ICleanupStep
    {
        public void Run()
        {
            MigrationState.Instance.MigrationInfoJobId = null;
            MigrationState.Instance.MigratedFrom = null;
        }
    }

    /// <summary>Drops the pairing with the other PC.</summary>
    public sealed class LoginCleanupStep : ICleanupStep
    {
        public void Run()
        {
            MigrationState.Instance.IsPaired = false;
        }
    }

    /// <summary>Drops the jobs registered for status reports and the last kept error.</summary>
    public sealed class ReportCleanupStep : ICleanupStep
    {
        public void Run()
        {
            ClientSettings.Instance.Tags.Clear();
            ErrorStore.LastError = null;
        }
    }

    /// <summary>Lets the peer-link monitor send its lost/re-established notices again.</summary>
    public sealed class MonitorCleanupStep : ICleanupStep
    {
        public void Run()
        {
            MigrationState.Instance.NetworkLostMessageSent = false;
            MigrationState.Instance.NetworkReEstablishedMessageSent = false;
        }
    }

    /// <summary>Puts the CDM's session settings back to their start values.</summary>
    public static class ConfigHelper
    {
        public static void ResetAll()
        {
            var state = MigrationState.Instance;
            state.IsJustTrusted = false;
            MigrationState.GotStopNewPCAck = false;
            state.TerminateBeingProcessed = false;
            state.ConnectStopSent = false;
            state.DontSendFurtherMsg = false;
            state.DontSendReEstablishedMsg = false;
        }
    }

    /// <summary>Keeps the feature version check result the terminate hands on.</summary>
    public static class OperationsHelper
    {
        public static bool? FeatureVersionVerifyResult { get; private set; }

        public static void SetFeatureVersionVerifyResult(bool result)
        {
            FeatureVersionVerifyResult = result;
        }
    }

    /// <summary>Removal of 035's firewall rules by name (netsh advfirewall, Windows-only: elsewhere the failure is logged).</summary>
    public static class FirewallRuleExtensions
    {
        public static void RemoveRule(this Migration.FirewallOptions firewall, string name)
        {
            try
            {
                using (var process = Process.Start(new ProcessStartInfo("netsh", "advfirewall firewall delete rule name=\"" + name + "\"") { UseShellExecute = false, CreateNoWindow = true }))
                {
                    process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.GetLogger(null).Warning(typeof(FirewallRuleExtensions), "RemoveRule - could not remove firewall rule " + name + ": " + ex.Message);
            }
        }
    }
}
