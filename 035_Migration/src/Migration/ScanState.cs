namespace Migration
{
    /// <summary>Whether a network scan for the other PC is running.</summary>
    public static class ScanState
    {
        public static bool IsNetworkScanActive { get; set; }
    }
}
