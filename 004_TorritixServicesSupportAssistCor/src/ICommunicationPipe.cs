/*
 * Common pipe endpoint contract: pipe name, connection flag, async text sending, and an event
 * carrying each received message.
 */
using System;
using System.Threading.Tasks;

namespace Torritix.Services.SupportAssist.CommunicationPipe
{
    public interface ICommunicationPipe
    {
        event EventHandler<MessageEventArguments> OnMessageReceived;

        bool IsConnected { get; }
        string PipeName { get; }

        Task SendMessage(string message);
    }
}
