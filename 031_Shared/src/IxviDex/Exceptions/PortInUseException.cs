namespace IxviDex.Exceptions
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    /// <summary>
    ///     Represents an exception when a port specified is already in used
    ///     by some other communication object for a similar component type
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class PortInUseException : Exception
    {
        /// <summary>Serves as a constructor for a port in use exception
        /// </summary>
        public PortInUseException()
        {
        }

        /// <summary>Serves as a constructor for a port in use exception
        /// </summary>
        /// <param name="message">
        ///     Additional data to help the end
        ///     user resolve the exception
        /// </param>
        public PortInUseException(string message)
            : base(message)
        {
        }

        /// <summary>Serves as a constructor for a port in use exception
        /// </summary>
        /// <param name="message">
        ///     Additional data to help the end
        ///     user resolve the exception
        /// </param>
        /// <param name="inner">Inner exception if its not null</param>
        public PortInUseException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PortInUseException" /> class.
        /// </summary>
        /// <param name="info">
        /// Serialization info.
        /// </param>
        /// <param name="context">
        /// Streaming context.
        /// </param>
        protected PortInUseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
