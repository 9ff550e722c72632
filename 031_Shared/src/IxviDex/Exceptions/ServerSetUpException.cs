namespace IxviDex.Exceptions
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    /// <summary>
    ///     Represents an exception when there is an error setting up a server
    ///     object
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class ServerSetUpException : Exception
    {
        /// <summary>Serves as a constructor for a server set up exception
        /// </summary>
        public ServerSetUpException()
        {
        }

        /// <summary>Serves as a constructor for a server set up exception
        /// </summary>
        /// <param name="message">
        ///     Additional data to help the end
        ///     user resolve the exception
        /// </param>
        public ServerSetUpException(string message)
            : base(message)
        {
        }

        /// <summary>Serves as a constructor for a server set up exception
        /// </summary>
        /// <param name="message">
        ///     Additional data to help the end
        ///     user resolve the exception
        /// </param>
        /// <param name="inner">Inner exception if its not null</param>
        public ServerSetUpException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerSetUpException" /> class.
        /// </summary>
        /// <param name="info">
        /// Serialization info.
        /// </param>
        /// <param name="context">
        /// Streaming context.
        /// </param>
        protected ServerSetUpException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
