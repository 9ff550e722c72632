namespace IxviDex.Exceptions
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    /// <summary>
    ///     Represents an exception when the the exclusion list
    ///     is not true or not yet updated.
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class ExclusionListNotTrueException : Exception
    {
        /// <summary>Serves as a constructor for an
        /// exclusion list not true exception
        /// </summary>
        public ExclusionListNotTrueException()
        {
        }

        /// <summary>Serves as a constructor for an
        /// exclusion list not true exception
        /// </summary>
        /// <param name="message">
        /// Additional data to help the end
        /// user resolve the exception
        /// </param>
        public ExclusionListNotTrueException(string message)
            : base(message)
        {
        }

        /// <summary>Serves as a constructor for an
        /// exclusion list not true exception
        /// </summary>
        /// <param name="message">
        /// Additional data to help the end
        /// user resolve the exception
        /// </param>
        /// <param name="inner">Inner exception if its not null</param>
        public ExclusionListNotTrueException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExclusionListNotTrueException" /> class.
        /// </summary>
        /// <param name="info">
        /// Serialization info.
        /// </param>
        /// <param name="context">
        /// Streaming context.
        /// </param>
        protected ExclusionListNotTrueException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
