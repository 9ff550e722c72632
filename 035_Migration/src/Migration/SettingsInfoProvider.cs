/*
 * Reads the settings JSON, checks its version against the configured one and returns its UI
 * settings tabs, first removing two items from one tab when their features are off. A version
 * mismatch throws CdmException 2501 to the caller. A missing file or any other failure is logged
 * and answered with Holder078.Items in place of the parsed tabs.
 */
namespace Migration
{

    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Defines the <see cref="SettingsInfoProvider" />
    /// </summary>
    public static class SettingsInfoProvider
    {
        #region Methods

        /// <summary>
        /// The log.
        /// </summary>
        private static readonly ILogger TraceLog = LogManager.Instance.GetLogger(StringHolder.Text);

        /// <summary>
        /// Gets the _domainType.
        /// </summary>
        private readonly static Type logSourceType = typeof(SettingsInfoProvider);

        /// <summary>
        /// Gets the settings info.
        /// </summary>
        /// <returns>The list of settings tabs.</returns>
        public static List<SettingsTab> GetSettingsInfo()
        {
            TraceLog.Info(logSourceType, "Start Implementation: GetSettingsInfo");
            try
            {
                // A parse failure, or a null envelope dereferenced on the next line, ends in the
                // general catch below and returns the fallback list.
                var settingsEnvelope = Newtonsoft.Json.JsonConvert.DeserializeObject<SettingsEnvelope>(ConfigSnapshot.ReadSettingsJson());
                // The comparison is exact and culture-invariant, so only an identical version
                // string lets the tabs through.
                if (string.Equals(settingsEnvelope.SettingsInfoJsonVersion, ConfigReader.GetSetting(SettingScope.Default, "SettingsInfoJsonVersion", true), StringComparison.InvariantCulture))
                {
                    // The tab is looked up once and shared by both removal blocks below; if it is
                    // absent, nothing is removed.
                    var uiTab = settingsEnvelope.UisettingsInfo.FirstOrDefault(tab => string.Equals(tab.Id, "498be22b-fb48-4c5e-9261-8308ef583fbf", StringComparison.InvariantCulture));
                    if (!NodeDirectory.IsEnabled())
                    {
                        if (uiTab != null)
                        {
                            var criticalProcess = uiTab.Items.FirstOrDefault(item => string.Equals(item.Id, "3rdf89be-dcb7-7eb4-9302-888247g22b466", StringComparison.InvariantCulture));
                            if (criticalProcess != null)
                            {
                                // Remove deletes only the first matching entry; its result is not
                                // used.
                                var removed = uiTab.Items.Remove(criticalProcess);
                            }
                        }
                    }

                    if (!PackageDirectory.IsEnabled())
                    {
                        if (uiTab != null)
                        {
                            var postMigPackages = uiTab.Items.FirstOrDefault(item => string.Equals(item.Id, "3aaf69cc-nzk7-3af5-7685-777287g98b547", StringComparison.InvariantCulture));
                            if (postMigPackages != null)
                            {
                                var removed = uiTab.Items.Remove(postMigPackages);
                            }
                        }
                    }

                    TraceLog.Info(logSourceType, "End Implementation: GetSettingsInfo");
                    return settingsEnvelope.UisettingsInfo;
                }
                TraceLog.ErrorFormat(logSourceType, "SettingsInfoJson version is invalid", new object[0]);
                throw new CdmException(2501, false, new[] { "Settings Info JSON version is Invalid" });
            }
            catch (CdmException)
            {
                // Rethrowing here keeps the version error from reaching the general Exception
                // catch, which would turn it into the fallback list.
                throw;
            }
            catch (FileNotFoundException ex)
            {
                // This catch sits before the general one, so a missing file logs only its own
                // message rather than the full inner-exception chain.
                TraceLog.ErrorFormat(logSourceType, "SettingsInfo failed. SettingsInfo.json file not found. Exception: {0} ", ex.Message);
                return Holder078.Items;
            }
            catch (Exception ex)
            {
                TraceLog.ErrorFormat(logSourceType, "SettingsInfo failed due to exception: {0} ", Migration.MigrationEvents.GetFullExceptionMessage(ex));
                return Holder078.Items;
            }
        }
        #endregion
    }
}
