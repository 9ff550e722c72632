/*
 * Handles one request message for a given pipe server, returning a boolean.
 */
namespace Torritix.Services.SupportAssist.CommunicationPipe
{
    public interface IApiMessageCommunicator
    {
        bool ExecuteRequest(ICommunicationPipeServer pipeServer, string requestMessage);
    }
}
