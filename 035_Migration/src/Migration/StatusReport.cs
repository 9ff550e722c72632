/*
 * Plain mutable data holder pairing a message identifier and text with a name, a MemberState value
 * and a boolean status; properties only store and return values.
 */
using System.Diagnostics.CodeAnalysis;

namespace Migration
{
    [ExcludeFromCodeCoverage]
    public sealed class StatusReport
    {
        private string name;
        /// <summary>
        /// Backs the SystemInfoType property.
        /// </summary>
        private MemberState systemInfoType;
        private string messageId;
        private string message;
        private bool status;

        /// <summary>
        /// Fresh instances hold null strings, false status and default(MemberState).
        /// </summary>
        public StatusReport() { }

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
        public MemberState SystemInfoType
        {
            get
            {
                return systemInfoType;
            }
            set
            {
                systemInfoType = value;
            }
        }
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
        /// Message text is stored as given, including null or empty.
        /// </summary>
        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
            }
        }
        /// <summary>
        /// Independent of Message; setting one never updates the other.
        /// </summary>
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
