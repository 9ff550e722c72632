/*
 * Event data for received pipe messages; the constructor sets the message, and it stays settable
 * afterwards.
 */
using System;

namespace Torritix.Services.SupportAssist.CommunicationPipe
{
    public class MessageEventArguments : EventArgs, IMessageEventArguments
    {
        public string Message { get; set; }

        public MessageEventArguments(string message)
        {
            Message = message;
        }
    }
}
