using System;

namespace Torritix.ServiceOS.Exceptions
{
    /// <summary>
    /// Indicates that the client is not authorized to access the ServiceOS Service.
    /// </summary>
    public class UnauthorizedAccessException : System.Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnauthorizedAccessException"/> class
        /// </summary>
        public UnauthorizedAccessException()
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="UnauthorizedAccessException"/> class
        /// </summary>
        public UnauthorizedAccessException(string message) : base(message)
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="UnauthorizedAccessException"/> class
        /// </summary>
        public UnauthorizedAccessException(string message, System.Exception innerException) : base(message, innerException)
        {
        }

    }

    /// <summary>
    /// Indicates that the ServiceOS Service is unavailable.
    /// </summary>
    public class ServiceNotAvailableException : System.Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceNotAvailableException"/> class
        /// </summary>
        public ServiceNotAvailableException()
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceNotAvailableException"/> class
        /// </summary>
        public ServiceNotAvailableException(string message) : base(message)
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceNotAvailableException"/> class
        /// </summary>
        public ServiceNotAvailableException(string message, System.Exception innerException) : base(message, innerException)
        {
        }

    }

    /// <summary>
    /// Indicates that Instant Restore is unavailable.
    /// </summary>
    public class InstantRestoreNotAvailableException : System.Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstantRestoreNotAvailableException"/> class
        /// </summary>
        public InstantRestoreNotAvailableException()
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="InstantRestoreNotAvailableException"/> class
        /// </summary>
        public InstantRestoreNotAvailableException(string message) : base(message)
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="InstantRestoreNotAvailableException"/> class
        /// </summary>
        public InstantRestoreNotAvailableException(string message, System.Exception innerException) : base(message, innerException)
        {
        }

    }

    /// <summary>
    /// Indicates that Instant Restore is NOT supported by the system.
    /// </summary>
    public class NotSupportedSystemException : System.Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NotSupportedSystemException"/> class
        /// </summary>
        public NotSupportedSystemException()
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="NotSupportedSystemException"/> class
        /// </summary>
        public NotSupportedSystemException(string message) : base(message)
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="NotSupportedSystemException"/> class
        /// </summary>
        public NotSupportedSystemException(string message, System.Exception innerException) : base(message, innerException)
        {
        }

    }

    /// <summary>
    /// Indicates the method is not supported on the system due to unsigned firmware, boot order (Secure Boot disabled feature), boot entry (dbxupdate required) etc.
    /// </summary>
    public class NotSupportedMethodException : System.Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NotSupportedMethodException"/> class
        /// </summary>
        public NotSupportedMethodException()
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="NotSupportedMethodException"/> class
        /// </summary>
        public NotSupportedMethodException(string message) : base(message)
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="NotSupportedMethodException"/> class
        /// </summary>
        public NotSupportedMethodException(string message, System.Exception innerException) : base(message, innerException)
        {
        }

    }
}
