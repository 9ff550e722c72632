namespace CdmEvents
{
    using System;
    using Migration;

    /// <summary>
    /// Terminate events of the CDM process: the peer's terminate packets arrive through 035's
    /// TerminateChannel, so the events here are that channel's events under the names the workers use.
    /// </summary>
    public static class ProcessEvents
    {
        /// <summary>The old PC reports its cleanup done (CleanUpCompletedOnOldPCPacket; the flag is StopSent).</summary>
        public static event TerminateChannel.CleanUpCompletedHandler PcStateChanged
        {
            add { TerminateChannel.CleanUpCompleted += value; }
            remove { TerminateChannel.CleanUpCompleted -= value; }
        }

        /// <summary>The new PC asks the old PC to terminate (TerminatedOnOldPCPacket).</summary>
        public static event TerminateChannel.TerminatedHandler OldPcCleanupRequested
        {
            add { TerminateChannel.Terminated += value; }
            remove { TerminateChannel.Terminated -= value; }
        }

        /// <summary>The peer acks the terminate (AckTerminatedOnOldPCPacket).</summary>
        public static event TerminateChannel.AckTerminatedHandler TerminateAckRequested
        {
            add { TerminateChannel.AckTerminated += value; }
            remove { TerminateChannel.AckTerminated -= value; }
        }

        /// <summary>Raised when the terminate cleanup of this PC has finished.</summary>
        public static event Action CleanupCompleted;

        public static void RaiseCleanupCompleted()
        {
            CleanupCompleted?.Invoke();
        }
    }
}
