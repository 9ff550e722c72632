using System;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace CdmMessages
{
    [ExcludeFromCodeCoverage]
    public abstract class MessageBase
    {
        protected MessageBase()
        {
        }

        /// <summary>
        /// Sender and Action are excluded from JSON because each subclass fixes them in code rather
        /// than reading them from the payload.
        /// </summary>
        [JsonIgnore]
        public abstract string Sender { get; }

        [JsonIgnore]
        public abstract string Action { get; }

        public string Component{ get; set; }

        public bool? NewPC{ get; set; }

        public string JobID{ get; set; }
    }
}
