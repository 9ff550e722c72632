using System;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace CdmMessaging
{
    [ExcludeFromCodeCoverage]
    public abstract class MessageBase
    {
        protected MessageBase()
        {
        }

        /// <summary>
        /// Command and MessageID are excluded from JSON because each subclass fixes them in code rather
        /// than reading them from the payload.
        /// </summary>
        [JsonIgnore]
        public abstract string Command { get; }

        [JsonIgnore]
        public abstract string MessageID { get; }

        public string Component{ get; set; }

        public bool? NewPC{ get; set; }

        public string JobID{ get; set; }

        /// <summary>
        /// The migration session the message belongs to.
        /// </summary>
        public string SessionId{ get; set; }

        /// <summary>
        /// Set by the sender for the component that sends it; null leaves it off the wire.
        /// </summary>
        public bool? IsValid{ get; set; }
    }
}
