namespace Torritix.Services.SupportAssist.TorritixDataVaultProvider.TorritixDataVault
{
    /// <summary>
    /// Summary log of the data vault collector: the hardware usage bands that the heartbeat reports.
    /// </summary>
    public class DCSA_Summary_Log
    {
        public Hardware_Info Hardware_Info { get; set; }
    }

    /// <summary>
    /// Share of the sampled time (percent) spent in each CPU-load band and each available-memory band, and the installed RAM.
    /// </summary>
    public class Hardware_Info
    {
        public double System_RAM_GB { get; set; }

        public double CPU_1_20_Pct { get; set; }
        public double CPU_20_40_Pct { get; set; }
        public double CPU_40_60_Pct { get; set; }
        public double CPU_60_80_Pct { get; set; }
        public double CPU_80_100_Pct { get; set; }

        public double AvailMem_0_256MB_Pct { get; set; }
        public double AvailMem_256_512MB_Pct { get; set; }
        public double AvailMem_512_768MB_Pct { get; set; }
        public double AvailMem_768_1024MB_Pct { get; set; }
        public double AvailMem_1024_1280MB_Pct { get; set; }
        public double AvailMem_1280_1536MB_Pct { get; set; }
        public double AvailMem_1536_1792MB_Pct { get; set; }
        public double AvailMem_1792_2048MB_Pct { get; set; }
        public double AvailMem_2048_2304MB_Pct { get; set; }
        public double AvailMem_2304_2560MB_Pct { get; set; }
        public double AvailMem_2560_2816MB_Pct { get; set; }
        public double AvailMem_2816_3072MB_Pct { get; set; }
        public double AvailMem_GT3072MB_Pct { get; set; }
    }
}
