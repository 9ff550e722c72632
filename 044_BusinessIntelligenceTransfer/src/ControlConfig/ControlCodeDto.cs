using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TellaVik.Statistics.ControlConfig
{
    /// <summary>
    /// The control settings the BI server answers an upload with (JSON), and that the client keeps
    /// per data folder. Empty lists block nothing; an UploadPeriodHours of 0 uploads on every run.
    /// </summary>
    [DataContract]
    public class ControlCodeDto
    {
        [DataMember] public int ConfigVersion { get; set; }
        [DataMember] public int UploadPeriodHours { get; set; }
        [DataMember] public List<string> BlockedTrackIds { get; set; }
        [DataMember] public List<string> BlockedModels { get; set; }
        [DataMember] public List<int> BlockedSubjects { get; set; }
        [DataMember] public string ControlFlag { get; set; }
        /// <summary>Client side only: UTC ticks of the last upload run.</summary>
        [DataMember] public long LastUploadTicks { get; set; }
    }
}
