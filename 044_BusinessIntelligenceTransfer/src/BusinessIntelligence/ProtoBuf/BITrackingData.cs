using System;
using System.Collections.Generic;
using ProtoBuf;

namespace BusinessIntelligence.ProtoBuf
{
    /// <summary>
    /// One usage event as it travels in a report.
    /// </summary>
    [ProtoContract]
    public class BITrackingEventDataSet
    {
        [ProtoMember(1)] public int EventSubject { get; set; }
        [ProtoMember(2)] public int EventPage { get; set; }
        [ProtoMember(3)] public int EventAction { get; set; }
        [ProtoMember(4)] public int EventAppID { get; set; }
        [ProtoMember(5)] public string EventCategory { get; set; }
        [ProtoMember(6)] public string EventLabel { get; set; }
        [ProtoMember(7)] public int EventCount { get; set; }
        [ProtoMember(8)] public DateTime EventClientTime { get; set; }
        [ProtoMember(9)] public string Reserved { get; set; }
        [ProtoMember(10)] public string GUID { get; set; }
        [ProtoMember(11)] public int Ecid { get; set; } = -1;
    }

    /// <summary>
    /// A group of events sharing service, OS, UI language and app version. Two sets with the same
    /// four values are equal (the events do not count), so a set can key the grouping dictionary.
    /// </summary>
    [ProtoContract]
    public class BITrackingEventConfigSet : IEquatable<BITrackingEventConfigSet>
    {
        [ProtoMember(1)] public string Service_Version { get; set; }
        [ProtoMember(2)] public string CallerOSVersion { get; set; }
        [ProtoMember(3)] public string UI_Language { get; set; }
        [ProtoMember(4)] public string UAP_Version { get; set; }
        [ProtoMember(5)] public List<BITrackingEventDataSet> Client_Events { get; set; } = new List<BITrackingEventDataSet>();

        public BITrackingEventConfigSet()
        {
        }

        public BITrackingEventConfigSet(BITrackingEventConfigSet config, List<BITrackingEventDataSet> events)
        {
            Service_Version = config.Service_Version;
            CallerOSVersion = config.CallerOSVersion;
            UI_Language = config.UI_Language;
            UAP_Version = config.UAP_Version;
            Client_Events = events;
        }

        public bool Equals(BITrackingEventConfigSet other)
        {
            return other != null && Service_Version == other.Service_Version && CallerOSVersion == other.CallerOSVersion
                && UI_Language == other.UI_Language && UAP_Version == other.UAP_Version;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BITrackingEventConfigSet);
        }

        public override int GetHashCode()
        {
            return (Service_Version + "\n" + CallerOSVersion + "\n" + UI_Language + "\n" + UAP_Version).GetHashCode();
        }
    }

    /// <summary>
    /// The report of one device and caller app: device fields, check codes and the event groups.
    /// </summary>
    [ProtoContract]
    public class BITrackingClientReportData
    {
        [ProtoMember(1)] public int Version { get; set; }
        [ProtoMember(2)] public string Track_ID { get; set; }
        [ProtoMember(3)] public string Track_ProtocolVer { get; set; }
        [ProtoMember(4)] public long Track_Serial_Count { get; set; }
        [ProtoMember(5)] public DateTime Client_utcDateTime { get; set; }
        [ProtoMember(6)] public string SerialNumber { get; set; }
        [ProtoMember(7)] public string Client_RandomUUID { get; set; }
        [ProtoMember(8)] public string Client_DeviceModel { get; set; }
        [ProtoMember(9)] public int Client_DeviceProductType { get; set; }
        [ProtoMember(10)] public string Client_CallerAppName { get; set; }
        [ProtoMember(11)] public string BiosVersion { get; set; }
        [ProtoMember(12)] public int IsBriveria { get; set; }
        [ProtoMember(13)] public DateTime Client_ManufacturingDate { get; set; }
        [ProtoMember(14)] public List<BITrackingEventConfigSet> BITrackingEventGroups { get; set; } = new List<BITrackingEventConfigSet>();
        [ProtoMember(15)] public byte[] Code { get; set; }
        [ProtoMember(16)] public string Code2 { get; set; }
        [ProtoMember(17)] public string Code3 { get; set; }

        public BITrackingClientReportData()
        {
        }

        public BITrackingClientReportData(int version)
        {
            Version = version;
        }
    }

    /// <summary>
    /// What is posted: the serialized report (Package, base64) and its signed hash (Code).
    /// </summary>
    [ProtoContract]
    public class BITrackingClientEncryptedData
    {
        [ProtoMember(1)] public int Version { get; set; }
        [ProtoMember(2)] public string Track_ID { get; set; }
        [ProtoMember(3)] public string Track_ProtocolVer { get; set; }
        [ProtoMember(4)] public string Code { get; set; }
        [ProtoMember(5)] public string Package { get; set; }

        public BITrackingClientEncryptedData()
        {
        }

        public BITrackingClientEncryptedData(int version)
        {
            Version = version;
        }
    }
}
