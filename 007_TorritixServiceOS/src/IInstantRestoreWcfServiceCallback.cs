namespace Torritix.ServiceOS
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IInstantRestoreWcfServiceCallback
    {
        [System.ServiceModel.OperationContractAttribute(IsOneWay = true, Action = "Torritix/ServiceOS/V1/IServiceOSWcfService/OnServiceNotifyResult")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Torritix.ServiceOS.ServiceException))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Torritix.ServiceOS.SnapshotCreationStatusResultData))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Torritix.ServiceOS.SnapshotCreationStatusData))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Torritix.ServiceOS.SnapshotData[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Torritix.ServiceOS.SnapshotData))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Torritix.ServiceOS.SnapshotEventData[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Torritix.ServiceOS.SnapshotEventData))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Torritix.ServiceOS.ApplySnapshotResultData))]
        void OnServiceNotifyResult(object context, string result);
    }
}
