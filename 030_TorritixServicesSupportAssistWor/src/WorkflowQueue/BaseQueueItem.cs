/*
 * Base queue entry that carries a lifecycle status, a last-updated time and the originating client
 * source; QueueController filters on these values.
 */
using Torritix.Services.SupportAssist.UtilityFiles;
using System;

namespace Torritix.Services.SupportAssist.WorkflowEngine.WorkflowQueue
{
    public class BaseQueueItem
    {
        public MessageType Status { get; set; }

        public DateTime UpdatedTime { get; set; }

        public ClientSource Source { get; set; }
    }
}
