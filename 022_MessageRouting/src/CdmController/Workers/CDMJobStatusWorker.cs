namespace CdmController.Workers
{
    using System;
    using System.Linq;

    using CdmMessaging;
    using CdmMessaging.CDMJobStatus.Out;
    using CdmMessaging.CDMJobStatus.In;
    using MessageRouting;

    public class CDMJobStatusWorker : WorkerRunRegistrar
    {
        #region Properties

        public string SequenceNumber { get; set; }

        #endregion Properties

        #region Methods

        [Notifiable]
        public MessageBase RunGet(MessageBase message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            // The cast throws InvalidCastException for any message that is not a Get.
            Get request = (Get)message;
            ConnectionStatusNotifier client = ConnectionStatusNotifier.Instance;
            GetAck Getack = new GetAck();

            // The task (job id) asked about is echoed back.
            Getack.CurrentTask = request.CurrentTask;
            // A job counts as running exactly when its id is among the client's tags, and the
            // match is exact string equality.
            Getack.JobStatus = ClientSettings.Instance.Tags.Contains(request.CurrentTask) ? "Running" : "NotRunning";

           // The ack answers the request's sequence number (injected into SequenceNumber by the dispatcher).
           client.SendAck(Getack, null, true, Convert.ToInt64(SequenceNumber), "CDMJobStatus", "Get", ComponentType.Default);
            // The reply goes out as an ack, so nothing is returned to the router.
            return null;
        }

        #endregion Methods
    }
}
