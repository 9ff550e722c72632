namespace Torritix.Services.SupportAssist.TorritixDataVaultProvider
{
    /// <summary>
    /// Data vault summary source registered for the heartbeat service.
    /// </summary>
    public class DDVSummaryInfo : IDDVSummaryInfo
    {
    }
}
