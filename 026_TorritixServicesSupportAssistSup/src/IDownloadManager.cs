/*
 * Declares the download operation, which reports its outcome as a WebExceptionStatus.
 */
namespace Torritix.Services.SupportAssist.SupportAssistDownloadManager
{
    using System.Net;

    public interface IDownloadManager
    {
        WebExceptionStatus DownLoad(string url, string outputFile);
    }
}
