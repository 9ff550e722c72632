using System.Collections.Generic;
using Torritix.Services.SupportAssist.PolicyManager.Policies;

namespace Torritix.Services.SupportAssist.PolicyManager
{
    /// <summary>
    /// Interface for the AlertPolicyReader
    /// </summary>
    public interface IAlertPolicyReader
    {
        /// <summary>
        /// Reads policies from the given file path
        /// </summary>
        /// <param name="fileName">alert policy path</param>
        /// <returns>policy list</returns>
        IEnumerable<PoliciesPolicy> ReadPolicies(string fileName);

        /// <summary>
        /// Reads agentpolicies from the given file path
        /// </summary>
        /// <param name="fileName">diagnostic policy path</param>
        /// <returns>agentpolicy list</returns>
        IEnumerable<AgentPoliciesAgentPolicy> ReadAgentPolicies(string fileName);

    }
}
