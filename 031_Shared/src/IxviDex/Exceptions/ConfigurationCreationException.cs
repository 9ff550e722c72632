namespace IxviDex.Exceptions
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    /// <summary>
    ///     Represents an exception when there is an error creating
    ///     the configuration.xml file for configuration mgnr
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class ConfigurationCreationException : Exception
    {
        /// <summary>Serves as a constructor for a
        /// configuration creation exception
        /// </summary>
        public ConfigurationCreationException()
        {
        }

        /// <summary>Serves as a constructor for a configuration creation exception
        /// </summary>
        /// <param name="message">
        ///     Additional data to help the end
        ///     user resolve the exception
        /// </param>
        public ConfigurationCreationException(string message)
            : base(message)
        {
        }

        /// <summary>Serves as a constructor for a configuration creation exception
        /// </summary>
        /// <param name="message">
        ///     Additional data to help the end
        ///     user resolve the exception
        /// </param>
        /// <param name="inner">Inner exception if its not null</param>
        public ConfigurationCreationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationCreationException" /> class.
        /// </summary>
        /// <param name="info">
        /// Serialization info.
        /// </param>
        /// <param name="context">
        /// Streaming context.
        /// </param>
        protected ConfigurationCreationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
