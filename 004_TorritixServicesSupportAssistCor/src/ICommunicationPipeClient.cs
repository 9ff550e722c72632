using System;

namespace Torritix.Services.SupportAssist.CommunicationPipe
{
    /// <summary>
    /// ICommunicationPipeClient interface defines the methods that can be invoked by Client Application to interact with Pipe Server.
    /// </summary>
    public interface ICommunicationPipeClient : ICommunicationPipe
    {
        /// <summary>
        /// Event to notify subscribers regarding pipe disconnected.
        /// </summary>
        event EventHandler<EventArgs> OnPipeClosed;

        /// <summary>
        /// Ends the client side of the pipe.
        /// </summary>
        void Disconnect();

        void Connect();
    }
}
