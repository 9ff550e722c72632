using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml.Serialization;

using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.PolicyManager.Policies;

namespace Torritix.Services.SupportAssist.PolicyManager
{
    /// <summary>
    /// This class reads the Alert policy file and the Diagnostics policy file using xml Deserialization and returns the individual attributes as a list so that it can be used for validations.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AlertPolicyReader : IAlertPolicyReader
    {
        #region Member variables

        /// <summary>
        /// Shared by all instances because the reader holds no other state.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(AlertPolicyReader), "");

        #endregion

        #region IAlertPolicyReader

        /// <summary>
        /// Read the alert policy file using Xml Serialization.
        /// </summary>
        /// <param name="fileName">Name of the file to read.</param>
        /// <returns></returns>
        public IEnumerable<PoliciesPolicy> ReadPolicies(string fileName)
        {
            // Only file-not-found and deserialization failures are logged before being rethrown;
            // other I/O or access errors reach the caller unlogged.
            try
            {
                Logger.Info($"Start Reading File {fileName}");
                // File.OpenRead opens the file with read-only access, and disposing the reader
                // releases the file before the method returns.
                using (StreamReader sr = new StreamReader(File.OpenRead(fileName)))
                {
                    // XmlSerializer wraps malformed XML or a wrong root element in
                    // InvalidOperationException, which is why that type is caught below.
                    XmlSerializer xs = new XmlSerializer(typeof(Policies.Policies));
                    Policies.Policies policies = (Policies.Policies)xs.Deserialize(sr);
                    Logger.Info($"Successfully Read File {fileName}");
                    // This is null, not empty, when the file has a root element but no Policy
                    // elements, and callers iterating over it would then throw.
                    return policies.Policy;
                }
            }
            catch (FileNotFoundException fileException)
            {
                Logger.Error($"File {fileName} doesn't exist", fileException);
                throw;
            }
            catch (InvalidOperationException invalidOperationException)
            {
                Logger.Error($"InvalidOperationException while Reading the file {fileName}", invalidOperationException);
                throw;
            }
        }

        /// <summary>
        /// Read the diagnostics policy file using Xml Serialization.
        /// </summary>
        /// <param name="fileName">Name of the file to read.</param>
        /// <returns></returns>
        public IEnumerable<AgentPoliciesAgentPolicy> ReadAgentPolicies(string fileName)
        {
            try
            {
                Logger.Info($"Start Reading File {fileName}");
                // This follows the same pattern as ReadPolicies, but the root element must be
                // AgentPolicies.
                using (StreamReader sr = new StreamReader(File.OpenRead(fileName)))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(AgentPolicies));
                    AgentPolicies agentPolicies = (AgentPolicies)xs.Deserialize(sr);
                    Logger.Info($"Successfully Read File {fileName}");
                    // This is null when the file has no AgentPolicy elements.
                    return agentPolicies.AgentPolicy;
                }
            }
            catch (FileNotFoundException fileException)
            {
                Logger.Error($"File {fileName} doesn't exist", fileException);
                throw;
            }
            catch (InvalidOperationException invalidOperationException)
            {
                Logger.Error($"InvalidOperationException while Reading the file {fileName}", invalidOperationException);
                throw;
            }
        }
        #endregion
    }
}
