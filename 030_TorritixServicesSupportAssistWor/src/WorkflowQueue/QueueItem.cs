/*
 * Queue entry that wraps a BaseModel. Two entries are equal when their messages share sequence
 * number, session signature and source, which lets Remove match an entry built on the spot against
 * the one already queued. The hash code uses only the sequence number, which stays consistent with
 * Equals.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;

namespace Torritix.Services.SupportAssist.WorkflowEngine.WorkflowQueue
{
    public class QueueItem : BaseQueueItem, IEquatable<QueueItem>
    {
        public BaseModel Message { get; set; }

        public bool Equals(QueueItem item)
        {
            if (item == null)
            {
                return false;
            }

            // Both entries must have a non-null Message and MetaData.
            if (Message.MetaData.SequenceNumber.Equals(item.Message.MetaData.SequenceNumber))
            {
                return string.Equals(Message.MetaData.SessionSignature, item.Message.MetaData.SessionSignature) && Message.MetaData.Source.Equals(item.Message.MetaData.Source);
            }

            return false;
        }

        public override bool Equals(object obj) => Equals(obj as QueueItem);

        public override int GetHashCode() => Message?.MetaData?.SequenceNumber.GetHashCode() ?? 0;
    }
}
