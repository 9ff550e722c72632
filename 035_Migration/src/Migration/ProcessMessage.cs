/*
 * Plain mutable record of a process message, with four unvalidated get/set properties over private
 * fields and no behavior.
 */
using System.Diagnostics.CodeAnalysis;

namespace Migration
{
    [ExcludeFromCodeCoverage]
    public sealed class ProcessMessage
    {
        private string name;
        private string messageId;
        private int processId;
        private bool status;

        /// <summary>
        /// Fields start at defaults: null strings, zero id and false status.
        /// </summary>
        public ProcessMessage() { }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        /// <summary>
        /// Stored as given; null values and duplicates across messages are not checked.
        /// </summary>
        public string MessageId
        {
            get
            {
                return messageId;
            }
            set
            {
                messageId = value;
            }
        }
        /// <summary>
        /// No range check; zero is the default and negative values are accepted.
        /// </summary>
        public int ProcessId
        {
            get
            {
                return processId;
            }
            set
            {
                processId = value;
            }
        }
        public bool Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }
    }
}
