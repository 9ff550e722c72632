namespace IxviDex.Exceptions
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    /// <summary>
    ///     Represents an exception when an object already exists or cannot
    ///     be created by the factories because it already exists
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class ObjectAlreadyExistsException : Exception
    {
        /// <summary>Serves as a constructor for a
        /// Object already exists exception
        /// </summary>
        public ObjectAlreadyExistsException()
        {
        }

        /// <summary>Serves as a constructor for an object already exists exception
        /// </summary>
        /// <param name="message">
        ///     Additional data to help the end
        ///     user resolve the exception
        /// </param>
        public ObjectAlreadyExistsException(string message)
            : base(message)
        {
        }

        /// <summary>Serves as a constructor for an object already exists exception
        /// </summary>
        /// <param name="message">
        ///     Additional data to help the end
        ///     user resolve the exception
        /// </param>
        /// <param name="inner">Inner exception if its not null</param>
        public ObjectAlreadyExistsException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectAlreadyExistsException" /> class.
        /// </summary>
        /// <param name="info">
        /// Serialization info.
        /// </param>
        /// <param name="context">
        /// Streaming context.
        /// </param>
        protected ObjectAlreadyExistsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
