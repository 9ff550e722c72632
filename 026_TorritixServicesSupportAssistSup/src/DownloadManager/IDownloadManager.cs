namespace Torritix.Services.SupportAssist.DownloadManager
{
    /// <summary>
    /// The download manager under the name the agent's container registers (IDownloadManager of the namespace
    /// Torritix.Services.SupportAssist.DownloadManager): the same contract as this program's IDownloadManager,
    /// implemented by SupportAssistDownloadManager.DownloadManager.
    /// </summary>
    public interface IDownloadManager : SupportAssistDownloadManager.IDownloadManager
    {
    }
}
