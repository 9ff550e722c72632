namespace IxviDex.Exceptions
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    /// <summary>
    ///     Represents an exception when an invalid PFX file is passed to any
    ///     function that accepts a PFX file as a parameter
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class InvalidPfxFileException : Exception
    {
        /// <summary>Serves as a constructor for an
        /// invalid PFX file exception
        /// </summary>
        public InvalidPfxFileException()
        {
        }

        /// <summary>Serves as a constructor for an invalid PFX file exception
        /// </summary>
        /// <param name="message">
        ///     Additional data to help the end
        ///     user resolve the exception
        /// </param>
        public InvalidPfxFileException(string message)
            : base(message)
        {
        }

        /// <summary>Serves as a constructor for an Invalid PFX file exception</summary>
        /// <param name="message">
        ///     Additional data to help the end
        ///     user resolve the exception
        /// </param>
        /// <param name="inner">Inner exception if its not null</param>
        public InvalidPfxFileException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidPfxFileException" /> class.
        /// </summary>
        /// <param name="info">
        /// Serialization info.
        /// </param>
        /// <param name="context">
        /// Streaming context.
        /// </param>
        protected InvalidPfxFileException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
