/*
 * Minimal contract for event data that carries one settable message string.
 */
namespace Torritix.Services.SupportAssist.CommunicationPipe
{
    public interface IMessageEventArguments
    {
        string Message { get; set; }
    }
}
