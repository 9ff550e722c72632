namespace Torritix.ServiceOS
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Fault detail sent by the service in FaultException&lt;ServiceException&gt;; Message carries
    /// a fault code such as SERVICE_CRITICAL_FAILURE.
    /// </summary>
    [DataContract(Name = "ServiceException", Namespace = "Torritix/ServiceOS/V1")]
    public class ServiceException : object, IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public string Message { get; set; }
    }

    /// <summary>
    /// Wire form of the snapshot creation feature status; ServiceOSSvc maps it to
    /// SnapshotCreationStatusResult.
    /// </summary>
    [DataContract(Name = "SnapshotCreationStatusResultData", Namespace = "Torritix/ServiceOS/V1")]
    public class SnapshotCreationStatusResultData : object, IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public SnapshotCreationStatusData Status { get; set; }

        [DataMember]
        public string Details { get; set; }
    }
}
