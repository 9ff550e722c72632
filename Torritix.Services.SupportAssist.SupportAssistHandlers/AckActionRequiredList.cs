using System.Collections.Generic;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// The message IDs whose acknowledgement from a client is handed on to their handler's Ack method; the
    /// acknowledgements of all other messages only remove the acknowledged message from the queue. The CDM's
    /// messages are relayed between the UI and the CDM, their acks with them.
    /// </summary>
    public class AckActionRequiredList : IAckActionRequired
    {
        private readonly HashSet<string> _messageIds = new HashSet<string> { "PreCheck", "Pairing", "Compatibility", "CDMJobStatus", "MigrationInfo", "Migration", "Network", "Battery" };

        public bool CheckForActionNeeded(BaseModel message)
        {
            return message?.MessageHeader?.MessageID != null && _messageIds.Contains(message.MessageHeader.MessageID);
        }
    }
}
