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
        public CdmMessage RunGet(CdmMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            // The cast throws InvalidCastException for any message that is not a Get.
            Get request = (Get)message;
            ConnectionStatusNotifier client = ConnectionStatusNotifier.Instance;
            GetAck Getack = new GetAck();

            Getack.SequenceNumber = request.SequenceNumber;
            // Only the path echoed back is wrapped in Base64String; the status lookup below uses
            // the raw path.
            Getack.Path = new Base64String(request.Path);
            // A job counts as running exactly when its path is among the client's tags, and the
            // match is exact string equality.
            Getack.Status = ClientSettings.Instance.Tags.Contains(request.Path) ? "Running" : "NotRunning";

           client.SendAck(Getack, null, true, ActionMap.ResolveTimeout(RunContext, ActionMap.DefaultTimeout), "CDMJobStatus", "Get", ComponentType.Default);
            // The reply goes out as an ack, so nothing is returned to the router.
            return null;
        }

        #endregion Methods
    }
}
