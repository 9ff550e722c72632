namespace IxviDex.Exceptions
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    /// <summary>
    ///     Represents an exception when tls connect fails.
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class TlsConnectFailedException : Exception
    {
        /// <summary>Serves as a constructor for a
        /// Tls connect failed exception
        /// </summary>
        public TlsConnectFailedException()
        {
        }

        /// <summary>Serves as a constructor for a Tls connect failed exception
        /// </summary>
        /// <param name="message">
        ///     Additional data to help the end
        ///     user resolve the exception
        /// </param>
        public TlsConnectFailedException(string message)
            : base(message)
        {
        }

        /// <summary>Serves as a constructor for a Tls connect failed exception
        /// </summary>
        /// <param name="message">
        ///     Additional data to help the end
        ///     user resolve the exception
        /// </param>
        /// <param name="inner">Inner exception if its not null</param>
        public TlsConnectFailedException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TlsConnectFailedException" /> class.
        /// </summary>
        /// <param name="info">
        /// Serialization info.
        /// </param>
        /// <param name="context">
        /// Streaming context.
        /// </param>
        protected TlsConnectFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
