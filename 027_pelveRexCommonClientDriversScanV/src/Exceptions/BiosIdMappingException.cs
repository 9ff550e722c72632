/*
 * Exception raised when a scanned system ID cannot be mapped to a product ID. The message template
 * carries one placeholder for that ID.
 */
using System;
using System.Runtime.Serialization;

namespace pelveRex.Common.Client.Drivers.Scan.ValidateScan.Exceptions
{
    [Serializable]
    public class BiosIdMappingException : Exception
    {

        /// <summary>
        /// Only the systemId constructor formats this template. The parameterless and
        /// inner-exception constructors keep the literal "{0}" in the message.
        /// </summary>
        public const string ExceptionMessage = "No Product maps to the following scanned System Id: {0}";

        public BiosIdMappingException()
            : base(ExceptionMessage)
        {
        }

        public BiosIdMappingException(string systemId)
            : base(string.Format(ExceptionMessage, systemId))
        {
        }

        public BiosIdMappingException(Exception innerException)
            : base(ExceptionMessage, innerException)
        {
        }

        public BiosIdMappingException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }

        protected BiosIdMappingException(SerializationInfo info, StreamingContext context) : base(info, context) { }

    }
}
