namespace IxviDex.Exceptions
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    /// <summary>
    ///     Represents an exception when there is already an active
    ///     listener on a given interface.
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class AlreadyListeningException : Exception
    {
        /// <summary>Serves as a constructor for an
        ///     already listening exception
        /// </summary>
        public AlreadyListeningException()
        {
        }

        /// <summary>Serves as a constructor for an already listening exception
        /// </summary>
        /// <param name="message">
        ///     Additional data to help the end
        ///     user resolve the exception
        /// </param>
        public AlreadyListeningException(string message)
            : base(message)
        {
        }

        /// <summary>Serves as a constructor for an already listening exception
        /// </summary>
        /// <param name="message">
        ///     Additional data to help the end
        ///     user resolve the exception
        /// </param>
        /// <param name="inner">Inner exception if its not null</param>
        public AlreadyListeningException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlreadyListeningException" /> class.
        /// </summary>
        /// <param name="info">
        /// Serialization information.
        /// </param>
        /// <param name="context">
        /// Streaming context.
        /// </param>
        protected AlreadyListeningException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
