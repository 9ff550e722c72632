namespace Torritix.Services.SupportAssist.TorritixDataVaultProvider
{
    /// <summary>
    /// Source of the data vault summary log handed to the heartbeat (registered by the agent's container).
    /// </summary>
    public interface IDDVSummaryInfo
    {
    }
}
