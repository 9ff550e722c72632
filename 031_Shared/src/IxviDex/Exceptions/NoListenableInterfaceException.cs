namespace IxviDex.Exceptions
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    /// <summary>
    ///     Represents an exception when there are no wired or wireless
    ///     interfaces that can be listened on i.e when the interface objects
    ///     are disabled
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class NoListenableInterfaceException : Exception
    {
        /// <summary>Serves as a constructor for a no listen able interface
        /// exception
        /// </summary>
        public NoListenableInterfaceException()
        {
        }

        /// <summary>Serves as a constructor for a no listen able interface exception
        /// </summary>
        /// <param name="message">
        /// Additional data to help the end
        /// user resolve the exception
        /// </param>
        public NoListenableInterfaceException(string message)
            : base(message)
        {
        }

        /// <summary>Serves as a constructor for a no listen able interface exception
        /// </summary>
        /// <param name="message">
        /// Additional data to help the end
        /// user resolve the exception
        /// </param>
        /// <param name="inner">Inner exception if its not null</param>
        public NoListenableInterfaceException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NoListenableInterfaceException" /> class.
        /// </summary>
        /// <param name="info">
        /// Serialization info.
        /// </param>
        /// <param name="context">
        /// Streaming context.
        /// </param>
        protected NoListenableInterfaceException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
