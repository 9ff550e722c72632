/*
 * Request helper: send a command and get a string back, read the latest response, close the pipe.
 */
namespace Torritix.Services.SupportAssist.CommunicationPipe
{
    public interface ICommunicationPipeClientHelper
    {
        string GetRecentResponse { get; }

        string SendRequest(string requestCommand);

        void ClosePipe();
    }
}
