using System.Collections.Generic;
using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.PolicyManager
{
    /// <summary>
    /// Interface for the AlertPolicyManager class
    /// </summary>
    public interface IAlertPolicyManager
    {
        /// <summary>
        /// To get simple alert list after validating with policyfile 
        /// </summary>
        /// <param name="alertDetails">all alert details</param>
        /// <param name="serviceTag">device machine service tag</param>
        /// <returns>the IEnumerable alert object</returns>
        IEnumerable<Alert> GetDDVFilteredAlerts(string alertDetails, string serviceTag);

        /// <summary>
        /// Gets DDV filtered alerts
        /// </summary>
        /// <param name="alertFileName">alert file name</param>
        /// <param name="onlyValidAlerts">valid alerts</param>
        /// <returns>the IEnumerable alert object</returns>
        IEnumerable<Alert> GetDDVFilteredAlerts(string alertFileName, bool onlyValidAlerts = false);

        /// <summary>
        /// To get simple alert list after validating with policyfile
        /// </summary>
        /// <param name="diagFileName">diagnostic file name</param>
        /// <param name="sysInfoFileName">system info file name</param>
        /// <param name="allAlerts">existing alert details</param>
        /// <returns>the IEnumerable alert object</returns>
        IEnumerable<Alert> GetDiagnosticFilteredAlerts(string diagFileName, string sysInfoFileName, bool allAlerts = false);

        /// <summary>
        /// To get alert list after filtered with dispatch attribute
        /// </summary>
        /// <param name="alerts">List of Alert objects</param>
        /// <param name="dispatchAttribute">boolean for dispatch</param>
        /// <returns>the IEnumerable alert object</returns>
        IEnumerable<Alert> GetAlertsByDispatchAttribute(IEnumerable<Alert> alerts, bool dispatchAttribute);

        /// <summary>
        /// To identify the current diagnostics is a Scheduled Scan result or not
        /// </summary>
        /// <param name="diagsFile">Diagnostics result file path</param>
        /// <returns>Boolean value</returns>
        bool IsScheduleScan(string diagsFile);

        /// <summary>
        /// Filter the policies with valid alerts
        /// </summary>
        /// <param name="alerts">Alert List</param>
        /// <returns>policies list</returns>
        IEnumerable<Alert> Filter(IEnumerable<Alert> alerts);

        /// <summary>
        /// Gets Manual Alert based on service tag
        /// </summary>
        /// <param name="serviceTag">device service tag</param>
        /// <param name="issueType">issue type</param>
        /// <returns>Gets Manual Alert</returns>
        Alert GetManualAlert(string serviceTag, string issueType);
    }
}
