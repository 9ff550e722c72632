namespace IxviDex.Exceptions
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    /// <summary>
    ///     Represents an exception when a packet is malformed i.e it would not be
    ///     serialized by the serializer
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class MalformedPacketException : Exception
    {
        /// <summary>Serves as a constructor for a malformed packet exception
        /// </summary>
        public MalformedPacketException()
        {
        }

        /// <summary>Serves as a constructor for a malformed packet exception
        /// </summary>
        /// <param name="message">
        ///     Additional data to help the end
        ///     user resolve the exception
        /// </param>
        public MalformedPacketException(string message)
            : base(message)
        {
        }

        /// <summary>Serves as a constructor for a malformed packet exception
        /// </summary>
        /// <param name="message">
        ///     Additional data to help the end
        ///     user resolve the exception
        /// </param>
        /// <param name="inner">Inner exception if its not null</param>
        public MalformedPacketException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MalformedPacketException" /> class.
        /// </summary>
        /// <param name="info">
        /// Serialization info.
        /// </param>
        /// <param name="context">
        /// Streaming context.
        /// </param>
        protected MalformedPacketException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
