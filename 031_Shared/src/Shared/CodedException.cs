namespace Shared
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Exception class domain specific exceptions
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class CdmException : Exception
    {
        /// <summary>
        /// Error Code for this exception
        /// </summary>
        private int errorCode;

        /// <summary>
        /// Recovery flag for exception.
        /// True is recovery is possible else False
        /// </summary>
        private bool recovery;

        /// <summary>
        /// Initializes a new instance of the <see cref="CdmException" /> class
        /// </summary>
        /// <param name="error">Error code</param>
        /// <param name="recovery">Recovery associated with this exception</param>
        /// <param name="args">Arguments for the error message</param>
        public CdmException(int error, bool recovery = false, params string[] args)
            : base(LocalizedMessages.FormatMessage(error, args))
        {
            // The base constructor has already formatted the message from this code, so a code
            // with no registered format throws before these assignments run.
            this.ErrorCode = error;
            this.Recovery = recovery;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CdmException" /> class
        /// </summary>
        /// <param name="error">Error code</param>
        /// <param name="info">Additional info attached to the exception</param>
        /// <param name="recovery">Recovery associated with this exception</param>
        /// <param name="args">Arguments for the error message</param>
        public CdmException(int error, string info, bool recovery = false, params string[] args)
            : base(string.Concat(LocalizedMessages.FormatMessage(error, args), " Misc Info = [", info, "]"))
        {
            // The info text is appended after the formatted message inside " Misc Info = [...]",
            // so a null info still yields the brackets with nothing inside.
            this.ErrorCode = error;
            this.Recovery = recovery;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CdmException" /> class
        /// </summary>
        /// <param name="error">Error code</param>
        /// <param name="inner">Inner exception</param>
        /// <param name="recovery">Recovery associated with this exception</param>
        /// <param name="args">Arguments for the error message</param>
        public CdmException(int error, Exception inner, bool recovery = false, params string[] args)
            : base(LocalizedMessages.FormatMessage(error, args), inner)
        {
            // Code and recovery flag are stored apart from the message so callers can branch on
            // them without parsing text.
            this.ErrorCode = error;
            this.Recovery = recovery;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CdmException" /> class
        /// </summary>
        /// <param name="error">Error code</param>
        /// <param name="info">Additional info attached to the exception</param>
        /// <param name="inner">Inner exception</param>
        /// <param name="recovery">Recovery associated with this exception</param>
        /// <param name="args">Arguments for the error message</param>
        public CdmException(int error, string info, Exception inner, bool recovery = false, params string[] args) : base(string.Concat(LocalizedMessages.FormatMessage(error, args), " Misc Info = [", info, "]"), inner)
        {
            // This overload combines the info suffix and the inner exception; the message is built
            // the same way as the info-only overload.
            this.ErrorCode = error;
            this.Recovery = recovery;
        }

        /// <summary>
        /// Gets or sets ErrorCode
        /// </summary>
        public int ErrorCode
        {
            get
            {
                return this.errorCode;
            }

            // The setter lets a handler change the code after construction, and the message text
            // is not rebuilt to match.
            set
            {
                this.errorCode = value;
            }
        }

        /// <summary>
        /// Gets or sets Recovery
        /// True is recovery is possible else False
        /// </summary>
        public bool Recovery
        {
            get
            {
                return this.recovery;
            }

            set
            {
                this.recovery = value;
            }
        }
    }
}
