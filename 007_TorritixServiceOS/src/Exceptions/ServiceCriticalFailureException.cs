using System;

namespace Torritix.ServiceOS.Exceptions
{
    /// <summary>
    /// Indicates there was a critical error in ServiceOS service.
    /// </summary>
    public class ServiceCriticalFailureException : System.Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceCriticalFailureException"/> class
        /// </summary>
        public ServiceCriticalFailureException()
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceCriticalFailureException"/> class
        /// </summary>
        public ServiceCriticalFailureException(string message) : base(message)
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceCriticalFailureException"/> class
        /// </summary>
        public ServiceCriticalFailureException(string message, System.Exception innerException) : base(message, innerException)
        {
        }

    }
}
