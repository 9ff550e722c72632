namespace Torritix.Services.SupportAssist.UtilityFiles
{
    /// <summary>
    /// Sender or target of a web-socket message.
    /// </summary>
    public enum ClientSource
    {
        None = 0,
        Unknown,
        Core,
        SAClient,
        UIClient,
        ChatUIClient,
        HardwareClient,
        RunDiagsClient,
        SelfHealingService,
        Excalibur,
        SupportAssistExcalibur,
        SupportAssistServer,
        // the CDM (041), under the name it gives itself on the wire
        CDM
    }

    /// <summary>
    /// Kind of a web-socket message.
    /// </summary>
    public enum MessageType
    {
        Request = 0,
        Response,
        Ack,
        Acknowledge = Ack,
        InProgress,
        Error,
        Terminate,
        Close,
        // a request as the CDM (022) names it
        New
    }

    /// <summary>
    /// Installed edition; the upper-case names are the same values under the spelling some callers use.
    /// </summary>
    public enum EProjectType
    {
        None = 0,
        Consumer = 1,
        CONSUMER = Consumer,
        Commercial = 2,
        COMMERCIAL = Commercial,
        ProManage = 3,
        PROMANAGE = ProManage
    }

    /// <summary>
    /// Client type reported to the heartbeat server.
    /// </summary>
    public enum ClientType
    {
        ouncbd = 0,
        ConsumerSvcSetup,
        ProManage
    }

    /// <summary>
    /// Client sub type reported to the heartbeat server.
    /// </summary>
    public enum ClientSubType
    {
        Consumer = 0,
        Commercial,
        Corporate
    }

    /// <summary>
    /// File upload kind found in the upload type: SAAnalytics is the click-stream upload, None the normal one.
    /// </summary>
    public enum EFileType
    {
        None = 0,
        SAAnalytics
    }

    /// <summary>
    /// Proxy configuration in use.
    /// </summary>
    public enum EProxyType
    {
        none = 0,
        systemproxy,
        userproxy
    }

    /// <summary>
    /// HTTP verbs of the REST clients.
    /// </summary>
    public enum HttpRestVerb
    {
        GET,
        POST,
        PUT,
        DELETE
    }

    /// <summary>
    /// Warranty classification of this machine.
    /// </summary>
    public enum EWarrantyStatus
    {
        Invalid = 0,
        InWarranty,
        OutOfWarranty,
        ProSupport,
        ProSupportPlus,
        ProSupportOneTime,
        ProSupportPlusOneTime,
        PartialServiceContract,
        ExtendedWarranty,
        BaseWarranty
    }

    /// <summary>
    /// Kind of a support case.
    /// </summary>
    public enum EServiceRequestType
    {
        OTHER = 0,
        SOFTWARE,
        HARDWARE
    }

    /// <summary>
    /// Keys of the Excalibur helper's replies (MessageHeader.Message) to the agent.
    /// </summary>
    public enum EExcaliburMessage
    {
        MessageID,
        IsExcaliburSupported,
        IsInstantRestoreEnabled,
        IsSnapshotAvailable,
        SnapshotsCount,
        SnapshotsUsedSpace,
        SnapshotsSpaceQuota,
        MinimumSnapshotsSpaceQuota,
        RecommendedSnapshotsSpaceQuota,
        MaximumSnapshotsSpaceQuota,
        SnapshotAppliedWithError,
        ApplySnapshotResult,
        ApplySnapshotId
    }
}
