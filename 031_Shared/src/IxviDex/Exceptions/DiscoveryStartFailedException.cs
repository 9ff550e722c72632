namespace IxviDex.Exceptions
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    /// <summary>
    ///     Represents an exception when UDP discovery fails to start
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class DiscoveryStartFailedException : Exception
    {
        /// <summary>Serves as a constructor for a
        /// DiscoveryStartFailedException
        /// </summary>
        public DiscoveryStartFailedException()
        {
        }

        /// <summary>Serves as a constructor for a DiscoveryStartFailedException
        /// </summary>
        /// <param name="message">
        ///     Additional data to help the end
        ///     user resolve the exception
        /// </param>
        public DiscoveryStartFailedException(string message)
            : base(message)
        {
        }

        /// <summary>Serves as a constructor for a DiscoveryStartFailedException
        /// </summary>
        /// <param name="message">
        ///     Additional data to help the end
        ///     user resolve the exception
        /// </param>
        /// <param name="inner">Inner exception if its not null</param>
        public DiscoveryStartFailedException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DiscoveryStartFailedException" /> class.
        /// </summary>
        /// <param name="info">
        /// Serialization Info.
        /// </param>
        /// <param name="context">
        /// Streaming context.
        /// </param>
        protected DiscoveryStartFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
