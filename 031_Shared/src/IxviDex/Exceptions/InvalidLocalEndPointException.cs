namespace IxviDex.Exceptions
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    /// <summary>
    ///     Represents an exception when an invalid endpoint is passed to
    ///     any function that accepts specific interfaces as parameters
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class InvalidLocalEndPointException : Exception
    {
        /// <summary>Serves as a constructor for an
        /// invalid local end point exception
        /// </summary>
        public InvalidLocalEndPointException()
        {
        }

        /// <summary>Serves as a constructor for an invalid local end point exception
        /// </summary>
        /// <param name="message">
        ///     Additional data to help the end
        ///     user resolve the exception
        /// </param>
        public InvalidLocalEndPointException(string message)
            : base(message)
        {
        }

        /// <summary>Serves as a constructor for an invalid local end point exception
        /// </summary>
        /// <param name="message">
        ///     Additional data to help the end
        ///     user resolve the exception
        /// </param>
        /// <param name="inner">Inner exception if its not null</param>
        public InvalidLocalEndPointException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidLocalEndPointException" /> class.
        /// </summary>
        /// <param name="info">
        /// Serialization info.
        /// </param>
        /// <param name="context">
        /// Streaming context.
        /// </param>
        protected InvalidLocalEndPointException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
