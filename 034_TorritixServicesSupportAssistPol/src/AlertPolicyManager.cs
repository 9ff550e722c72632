using System;
using System.Collections.Generic;
using System.Linq;

using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.TorritixDataVaultProvider;
using Torritix.Services.SupportAssist.DiagnosticDataProvider;
using Torritix.Services.SupportAssist.PolicyManager.Policies;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;

namespace Torritix.Services.SupportAssist.PolicyManager
{
    /// <summary>
    /// Filters policies based on the notification from the agent
    /// </summary>
    public class AlertPolicyManager : IAlertPolicyManager
    {
        #region Member variables

        private readonly IAppSettings _appSettings;
        private readonly IAlertPolicyReader _alertPolicyReader;
        private readonly IDDVDataTransformer _ddvDataTransformer;
        private readonly IDiagnosticDataTransformer _diagnosticDataTransformer;

        #endregion

        #region Constructors

        /// <summary>
        /// parameterised constructor for filtering out alerts
        /// </summary>
        /// <param name="appSettings">app setting interface object</param>
        /// <param name="alertPolicyReader">Alert policy read interface</param>
        /// <param name="ddvDataTransformer">DDV data transformer object</param>
        /// <param name="diagnosticDataTransformer">Diagnostic Data transformer object</param>
        public AlertPolicyManager(IAppSettings appSettings, IAlertPolicyReader alertPolicyReader, IDDVDataTransformer ddvDataTransformer, IDiagnosticDataTransformer diagnosticDataTransformer)
        {
            _appSettings = appSettings;
            _alertPolicyReader = alertPolicyReader;
            _ddvDataTransformer = ddvDataTransformer;
            _diagnosticDataTransformer = diagnosticDataTransformer;
        }

        #endregion


        #region IAlertPolicyManager

        /// <summary>
        /// To get simple alert list after validating with policyfile 
        /// </summary>
        /// <param name="alertDetails">all alert details</param>
        /// <param name="serviceTag">device machine service tag</param>
        /// <returns>the IEnumerable alert object</returns>
        public IEnumerable<Alert> GetDDVFilteredAlerts(string alertDetails, string serviceTag)
        {
            IEnumerable<Alert> alerts = _ddvDataTransformer.GetAlerts(alertDetails, serviceTag);
            return GetFilteredAlerts(alerts);
        }

        /// <summary>
        /// To get simple alert list after validating with policyfile
        /// </summary>
        /// <param name="alertFileName">alert file path</param>
        /// <param name="onlyValidAlerts">only valid alerts to be included</param>
        /// <returns>the IEnumerable alert object</returns>
        public IEnumerable<Alert> GetDDVFilteredAlerts(string alertFileName, bool onlyValidAlerts = false)
        {
            IEnumerable<Alert> alerts = _ddvDataTransformer.GetAlerts(alertFileName);
            return GetFilteredAlerts(alerts, onlyValidAlerts);
        }

        /// <summary>
        /// To get simple alert list after validating with policyfile
        /// </summary>
        /// <param name="diagFileName">diagnostic file name</param>
        /// <param name="sysInfoFileName">system info file name</param>
        /// <param name="allAlerts">boolean for all alerts</param>
        /// <returns>the IEnumerable alert object</returns>
        public IEnumerable<Alert> GetDiagnosticFilteredAlerts(string diagFileName, string sysInfoFileName, bool allAlerts = false)
        {
            IEnumerable<Alert> alerts = _diagnosticDataTransformer.GetAlerts(diagFileName, sysInfoFileName);
            return GetFilteredAlerts(alerts, allAlerts);
        }

        /// <summary>
        /// To get alert list after filtered with dispatch attribute
        /// </summary>
        /// <param name="alerts">List of Alert objects</param>
        /// <param name="dispatchAttribute">boolean for dispatch alerts</param>
        /// <returns>the IEnumerable alert object</returns>
        public IEnumerable<Alert> GetAlertsByDispatchAttribute(IEnumerable<Alert> alerts, bool dispatchAttribute)
        {
            // The dispatch test is exact: an alert with no RecommendationDetails counts as
            // non-dispatch, so it is returned only when dispatchAttribute is false. Every alert
            // lands in exactly one of the two result sets.
            return alerts.Where(alert =>
            {
                if (alert.RecommendationDetails != null && alert.RecommendationDetails.Status == ERecommendationStatus.Dispatch)
                {
                    return dispatchAttribute;
                }

                return !dispatchAttribute;
            });
        }

        /// <summary>
        /// To identify the current diagnostics is a Scheduled Scan result or not
        /// </summary>
        /// <param name="diagsFile">Diagnostics result file path</param>
        /// <returns>Boolean value</returns>
        public bool IsScheduleScan(string diagsFile)
        {
            return _diagnosticDataTransformer.IsScheduledScan(diagsFile);
        }

        /// <summary>
        /// Filter the policies with valid alerts
        /// </summary>
        /// <param name="alerts">Alert List</param>
        /// <returns>policies list</returns>
        public IEnumerable<Alert> Filter(IEnumerable<Alert> alerts)
        {
            // The alert policy file is read again on every call, so edits to it take effect
            // without a restart.
            var policies = _alertPolicyReader.ReadPolicies(_appSettings.AlertPolicyFile);
            IList<Alert> filteredAlerts = new List<Alert>();
            foreach (var alert in alerts)
            {
                // Only policies with AutoCase ENABLED or ANALYTIC admit an alert here; DISABLED
                // policies never do. An alert matching two qualifying policies is added twice, and
                // its fields end up holding the values of the last policy matched.
                foreach (var policy in policies.Where(policy => ValidationUtility.IsValidAlert(alert.EventSource, alert.EventId, alert.TrapId, policy.EventSourceType, policy.EventId, policy.TrapId) && (policy.AutoCase == EAutoCaseType.ENABLED || policy.AutoCase == EAutoCaseType.ANALYTIC)))
                {
                    // Entitlement and AutoCaseType are set only after the parse succeeds, so on a
                    // bad ResolutionType they keep whatever an earlier policy or the source set,
                    // and only ResolutionType falls back to Others.
                    try
                    {
                        alert.ResolutionType = EnumUtility<EAlertResolutionType>.Parse(policy.ResolutionType);
                        alert.Entitlments = policy.Entitlement;
                        alert.AutoCaseType = policy.AutoCase.ToString();
                    }
                    catch (Exception)
                    {
                        alert.ResolutionType = EAlertResolutionType.Others;
                    }
                    filteredAlerts.Add(alert);
                }
            }

            // Skipping enrichment on an empty result avoids reading the diagnostic policy file
            // when nothing qualified.
            return filteredAlerts.Any() ? EnrichAgentPolicyDetails(filteredAlerts) : filteredAlerts;
        }

        /// <summary>
        /// Filter the policies with valid alerts
        /// </summary>
        /// <param name="alerts">Alert List</param>
        /// <param name="validAlerts">boolean for valid alerts</param>
        /// <returns>policies list</returns>
        public IEnumerable<Alert> Filter(IEnumerable<Alert> alerts, bool validAlerts)
        {
            var policies = _alertPolicyReader.ReadPolicies(_appSettings.AlertPolicyFile);
            IList<Alert> filteredAlerts = new List<Alert>();
            foreach (var alert in alerts)
            {
                // Unlike the single-argument overload, this one ignores AutoCase, so DISABLED
                // policies also admit alerts. The validAlerts argument is not read; the overload
                // choice alone makes the difference.
                foreach (var policy in policies.Where(policy => ValidationUtility.IsValidAlert(alert.EventSource, alert.EventId, alert.TrapId, policy.EventSourceType, policy.EventId, policy.TrapId)))
                {
                    try
                    {
                        alert.ResolutionType = EnumUtility<EAlertResolutionType>.Parse(policy.ResolutionType);
                        alert.Entitlments = policy.Entitlement;
                        alert.AutoCaseType = policy.AutoCase.ToString();
                    }
                    catch (Exception)
                    {
                        alert.ResolutionType = EAlertResolutionType.Others;
                    }
                    filteredAlerts.Add(alert);
                }
            }

            return filteredAlerts.Any() ? EnrichAgentPolicyDetails(filteredAlerts) : filteredAlerts;

        }

        /// <summary>
        /// Enrich Agent Policy details for the Alert
        /// </summary>
        /// <param name="alerts">Alert List</param>
        /// <returns>The filtered Alert list</returns>
        private IEnumerable<Alert> EnrichAgentPolicyDetails(IEnumerable<Alert> alerts)
        {
            // The diagnostic policy file is read on every call, so a missing or malformed file
            // makes the whole filter throw even though the alerts were already matched.
            IEnumerable<AgentPoliciesAgentPolicy> agentPolicies = _alertPolicyReader.ReadAgentPolicies(_appSettings.DiagnosticPolicyFile);
            foreach (var alert in alerts)
            {
                foreach (var koalaPolicy in agentPolicies.Where(koalaPolicy => ValidationUtility.IsValidAlert(alert.EventSource, alert.EventId, alert.TrapId, koalaPolicy.EventSourceType, koalaPolicy.EventId, koalaPolicy.TrapId)))
                {
                    // Only agent policies whose EventSourceType is exactly "DDV" (case-sensitive)
                    // supply a command and commodity. When several match, the last one wins.
                    if (koalaPolicy.EventSourceType.Equals("DDV"))
                    {
                        alert.DiagnosticExecutionCommand = koalaPolicy.Command;
                        alert.Commodity = koalaPolicy.Commodity;
                    }
                }
            }

            // The same alert instances are returned after being changed in place, so callers
            // holding the input alerts see the new fields too.
            return alerts;
        }

        /// <summary>
        /// Gets valid Alert details
        /// </summary>
        /// <param name="alerts">Alert List</param>
        /// <param name="onlyValidAlerts">boolean for only valid alerts</param>
        /// <returns>The filtered Alert list</returns>
        private IEnumerable<Alert> GetFilteredAlerts(IEnumerable<Alert> alerts, bool onlyValidAlerts = false)
        {
            // onlyValidAlerts selects the overload that skips the AutoCase check, so true returns
            // more alerts, not fewer.
            if (onlyValidAlerts)
            {
                return Filter(alerts, true);
            }

            return Filter(alerts);
        }

        /// <summary>
        /// Gets manual alert details
        /// </summary>
        /// <param name="serviceTag">service tag for the device</param>
        /// <param name="issueType">issue type</param>
        /// <returns>The manual Alert, or null when no policy matches</returns>
        public Alert GetManualAlert(string serviceTag, string issueType)
        {
            var policies = _alertPolicyReader.ReadPolicies(_appSettings.AlertPolicyFile);

            // The source type is compared ignoring case, but the issue type must equal TrapId
            // exactly. Only the first matching policy is used.
            var policy = policies.FirstOrDefault(candidate => candidate.EventSourceType.Equals("MANUAL", StringComparison.InvariantCultureIgnoreCase) && candidate.TrapId.Equals(issueType));
                
                if(policy != null)
                {
                // Unlike Filter, a ResolutionType that fails to parse is not caught here and the
                // exception reaches the caller. Severity and case severity are fixed, not taken
                // from the policy.
                Alert alert = new Alert(serviceTag)
                {
                    EventSource = policy.EventSourceType,
                    TrapId = policy.TrapId,
                    EventId = policy.EventId,
                    Severity = ESeverity.Normal,
                    CaseSeverity = ECaseSeverity.P1,
                    Entitlments = policy.Entitlement,
                    ResolutionType = EnumUtility<EAlertResolutionType>.Parse(policy.ResolutionType),
                    IsScheduledOrMonitoredAlert = false,
                    TimeStamp = DateTime.Now.ToUniversalTime()
                };

                return alert;
            }

            return null;
        }
        #endregion
    }
}
