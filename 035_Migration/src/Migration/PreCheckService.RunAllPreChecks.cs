/*
 * Runs the migration precheck. It builds one shared PreCheckContext from the invocation mode and
 * the settings, and runs six context actions at the same time to fill a SystemInfo result. It then
 * joins the separate check results into one success flag. When that flag is true and the firewall
 * setting is also true, it goes on to ValidateMigration with the context's profile and
 * FirewallManager, and it reports whether the precheck completed or failed. A helper checks the
 * status audit for a fallback that finished in the current migration.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using MimeLio.PreCheck.Out;
using App.DataTransfer;

namespace Migration
{
    public sealed partial class PreCheckService : IMigrationPreCheck, IPreCheckService
    {
        /// <summary>
        /// Returns the context's response, so the caller gets the same object that the parallel
        /// actions wrote into.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public MigrationResponse RunAllPreChecks(bool isCommandLineInvoked)
        {
            PreCheckContext context = new PreCheckContext();
            context.Owner = this;
            context.UseAllowRules = isCommandLineInvoked;
            // The instance field follows the invocation mode, so a command-line run sets
            // isAdminModeSkipped to true.
            isAdminModeSkipped = context.UseAllowRules;
            ResetMigrationId(context.UseAllowRules);
            StatusReporter.LogAndWriteToConsoleIfPossible(MigrationStatusCodes.CommonMigrationStatus.PreCheck.ToString());
            context.SkipFirewallRules =
              Convert.ToBoolean(ConfigReader.GetAppSettingValue(SettingScope.AppSettings, "AutomaticallyAddFirewallRule", true));
            context.ShouldWhitelistMcAfee = IsMcAfeeWhitelistRequired();

            MigrationResponse response = new MigrationResponse();
            response.Precheck = new App.Markers.SystemInfo();
            context.Response = response;

            // The setting PreCheckShellRunner names another IPreCheckService that runs the shell
            // commands (netsh, net and netstat are Windows programs).
            string runnerType = ConfigReader.GetValue(SettingScope.Defaults, "PreCheckShellRunner", false);
            // With no setting, a new PreCheckService is used. Otherwise Type.GetType, with
            // throwOnError true, throws if the named type can't be loaded, and
            // Activator.CreateInstance needs a public constructor with no parameters.
            context.Profile = string.IsNullOrEmpty(runnerType) ? new PreCheckService() : (IPreCheckService)Activator.CreateInstance(Type.GetType(runnerType, true));
            context.RuleOptions = new FirewallManager();
            var actions = new Action[] { context.SetResponseFromProfile, context.SetResponseFromPolicy, context.ApplyPreCheckResponse, context.SetResponseFromPath, context.SetResponseIfPresent, context.ApplyFirewallRules };
            // Parallel.Invoke starts all six actions in no fixed order and returns only after
            // every one has finished. An exception in any action comes out here as an
            // AggregateException.
            Parallel.Invoke(actions);
            // Reads the response back from the context, so whatever an action assigned to
            // context.Response is what gets judged and returned.
            response = context.Response;

            var checkResults = context.Response.Precheck;
            // Every check must pass for the overall result to be true; a single failed check, such
            // as the locale, marks the whole precheck as failed. The battery is judged only where
            // a battery request was available.
            response.PreCheckSuccess = checkResults.OS.Success
                                        && checkResults.Locale.Success
                                        && checkResults.Network.Success
                                        && checkResults.LoggedInUserInfo.Admin
                                        && checkResults.Applications.Success
                                        && (checkResults.Battery == null || checkResults.Battery.Success)
                                        && checkResults.Firewall.Success;

            if (context.Response.PreCheckSuccess)
            {
                // SkipFirewallRules holds the AutomaticallyAddFirewallRule setting, so a true
                // setting together with a passed precheck leads to ValidateMigration.
                if (context.SkipFirewallRules)
                {
                    logger.Info(logType, String.Format("Precheck : precheck status: {0} and AddFirewallAutomatically enabled", context.Response.PreCheckSuccess));
                    var autoPortAdditionResult = ValidateMigration(context.UseAllowRules, context.Profile,
                        context.RuleOptions);
                }
            }
            logger.Info(logType, "Precheck : precheck status:" + context.Response.PreCheckSuccess.ToString());
            // Picks PreCheckCompleted or PreCheckFailed from the overall flag.
            StatusReporter.LogAndWriteToConsoleIfPossible(context.Response.PreCheckSuccess
                ? MigrationStatusCodes.CommonMigrationStatus.PreCheckCompleted.ToString()
                : MigrationStatusCodes.CommonMigrationStatus.PreCheckFailed.ToString());
            return context.Response;
        }


        /// <summary>
        /// Tells whether the current migration has a finished fallback. It returns true only if the
        /// audit holds a FallbackInProfiles record for MigrationInfo.Current.MigrationId and also a
        /// FallbackCompleted or FallbackCompletedWithWarnings record for it. For example,
        /// FallbackInProfiles plus FallbackCompletedWithWarnings gives true, while
        /// FallbackCompleted alone gives false.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private static bool HasMigrationStatusAudit()
        {
            // The using block disposes the query after the three lookups, including when the
            // method returns early.
            using (MigrationStatusQuery migrationStatusAuditRepository = new MigrationStatusQuery())
            {
                logger.Info(logType, "Start Implementation: migrationStatusAuditRepository");
                var migrationHasFallbackAttempt = migrationStatusAuditRepository.GetAll(ms => ms.Status == MigrationStatusCodes.NewPCMigrationStatus.FallbackInProfiles.ToString() &&
                                                                                                     ms.MigrationId == MigrationInfo.Current.MigrationId).Any();
                var migrationFallbackCompletedWithWarnings = migrationStatusAuditRepository.GetAll(ms => ms.Status == MigrationStatusCodes.NewPCMigrationStatus.FallbackCompletedWithWarnings.ToString() &&
                                                                                                      ms.MigrationId == MigrationInfo.Current.MigrationId).Any();
                var migrationFallbackCompleted = migrationStatusAuditRepository.GetAll(ms => ms.Status == MigrationStatusCodes.NewPCMigrationStatus.FallbackCompleted.ToString() &&
                                                                                                      ms.MigrationId == MigrationInfo.Current.MigrationId).Any();
                logger.Info(logType, "End Implementation: migrationStatusAuditRepository");
                if (migrationHasFallbackAttempt) return (migrationFallbackCompletedWithWarnings || migrationFallbackCompleted);

                return false;
            }
        }
    }
}
