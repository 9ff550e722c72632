namespace BusinessIntelligenceTransfer.Uploader
{
    /// <summary>
    /// One record file handed down the IDataHandler chain, with the run's settings.
    /// </summary>
    public class BIFileInfo
    {
        public string FilePath { get; set; }
        public string ClientSerialNumber { get; set; }
        public bool IsDebugBI { get; set; }
        public string TrackID { get; set; }
        public bool IsDisabled { get; set; }
    }
}
