using IxviDex;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using CdmController.Utils;

namespace MessageRouting
{
    public sealed class JobManager
    {
        /// <summary>
        /// Lazy builds the single instance once, on first use, even when several threads ask at the
        /// same time.
        /// </summary>
        private static readonly Lazy<JobManager> lazy =
            new Lazy<JobManager>(() => new JobManager());
        private readonly static ILogger log = LogManager.Instance.GetLogger(null);
        private readonly static Type logType = typeof(JobManager);
        public static JobManager Instance { get { return lazy.Value; } }

        public string RegisterJob(Dictionary<object, object> jsonData)
        {
            try
            {
                string msgType = Convert.ToString(DictionaryExtensions.GetValue(jsonData, "MetaData.MessageType"));
                string source = Convert.ToString(DictionaryExtensions.GetValue(jsonData, "MetaData.Source"));
                if (msgType == "New")
                {
                    if (source == "Core")
                    {
                        string messageId = Convert.ToString(DictionaryExtensions.GetValue(jsonData, "MessageHeader.MessageID"));
                        string seqNum = Convert.ToString(DictionaryExtensions.GetValue(jsonData, "MetaData.SequenceNumber"));
                        // For example, message id "42" and sequence "3" give "CDM_42_3". Missing
                        // values come back from Convert.ToString as empty strings, so the id
                        // becomes "CDM__".
                        string jobId = "CDM_" + messageId + "_" + seqNum;
                        log.Debug(logType, "Registered JobId " + jobId + " ");
                        ClientSettings.Instance.Tags.Add(jobId);
                        return jobId;
                    }
                }

                // Messages that are not new or do not come from Core register nothing and return
                // null.
                return null;
            }
            catch(Exception ex)
            {
                log.Error(logType, "Caught exception - {0}", ex);
                // The bare throw keeps the original stack trace once the error is logged.
                throw;
            }
            
        }

        public void HandleMessage(string context, string status, string source, string mgr, string msg)
        {
            try
            {

                if (mgr == "MigrationInfo")
                {
                    var completedStatus = new[] { "Status" };
                    if (completedStatus.Contains(msg))
                    {
                        return;
                    }
                }

                // Status updates from these managers never complete a job, so they leave Tags
                // untouched.
                if (mgr == "Migration" && msg == "Status" ||
                    mgr == "Network" && msg == "Status" ||
                    mgr == "Battery" && msg == "Status")
                {
                    return;
                }

                if (status == "New")
                {
                    if (source == "CDM")
                    {
                        List<string> completedJobKeys = new List<string>();
                        foreach (string job in ClientSettings.Instance.Tags)
                        {
                            // Each whole tag is compared with the segment between the first and
                            // second underscore of context, so "A_42_3" gives "42". A context
                            // without an underscore, or none (a message a worker sends on its own,
                            // without a job id), matches nothing.
                            if (job == context?.Split(new char[] { '_' }).Skip(1).FirstOrDefault())
                            {
                                completedJobKeys.Add(job);

                            }
                        }

                        // Removal happens in a second pass because changing Tags while the first
                        // loop enumerates it would throw.
                        foreach (string job in completedJobKeys)
                        {
                            bool res = ClientSettings.Instance.Tags.Remove(job);
                            log.Debug(logType, "Completed JobId " + job + " ");
                        }
                    }
                }
                   
            }
            catch (Exception ex)
            {
                log.Error(logType, "Caught exception - {0}", ex);
                throw;
            }
        }
    }
}
