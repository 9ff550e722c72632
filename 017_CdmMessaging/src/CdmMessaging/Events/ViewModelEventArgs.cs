/*
 * Event payload that pairs a MessageBase with the command, message id and sequence number it was
 * raised for, plus an optional status flag and ErrorInfo. All fields are readonly and set only in
 * the two constructors, and the properties only read them.
 */
namespace CdmMessaging.Events
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using CdmMessages;

    [ExcludeFromCodeCoverage]
    // ReSharper disable once InconsistentNaming
    public class ViewModelEventArgs : EventArgs
    {
        private readonly MessageBase m_message;
        private readonly string m_command;
        private readonly string m_messageId;
        private readonly long   m_sequenceNumber;
        private readonly bool   m_status;
        private readonly ErrorInfo m_details; 

        /// <summary>
        /// This overload leaves Status false and ErrorDetails null.
        /// </summary>
        public ViewModelEventArgs( MessageBase messageBase, string command, string messageId, long sequenceNumber )
        {
            this.m_message = messageBase;
            // Command and MessageId are stored as passed, not read from or checked against the
            // message, so they still work when the message is an UnsupportedMessage whose own
            // Command and MessageID throw.
            this.m_command = command;
            this.m_messageId = messageId;
            this.m_sequenceNumber = sequenceNumber;
        }

        public ViewModelEventArgs(MessageBase messageBase, string command, string messageId, long sequenceNumber, bool status, ErrorInfo details)
        {
            this.m_message = messageBase;
            this.m_command = command;
            this.m_messageId = messageId;
            this.m_sequenceNumber = sequenceNumber;
            m_status = status;
            this.m_details = details;
        }

        public MessageBase Message
        {
            get { return this.m_message; }
        }

        public string Command
        {
            get { return this.m_command; }
        }

        public string MessageId
        {
            get { return this.m_messageId; }
        }

        public long SeqeunceNumber
        {
            get { return this.m_sequenceNumber; }
        }

        public bool Status
        {
            get { return m_status; }
        }

        public ErrorInfo ErrorDetails
        {
            get { return m_details; }
        }
    }
}
