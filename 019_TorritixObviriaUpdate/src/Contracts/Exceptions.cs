using System;

namespace Torritix.Obviria.Update
{
    /// <summary>Thrown when an operation is asked for while another one runs.</summary>
    [Serializable]
    public class ServiceBusyException : Exception
    {
        public ServiceBusyException(string message) : base(message) { }
    }

    /// <summary>Thrown while the service state does not allow operations (starting, stopping, self-update).</summary>
    [Serializable]
    public class ServiceBlockedException : Exception
    {
        /// <summary>The operation id that progress reports carry while the service itself is reported.</summary>
        public static readonly Guid SERVICE_BLOCKED_GUID = new Guid("5c3f9b0e-2d41-4a8e-9f61-0c7d2b1e4a90");

        public ServiceBlockedException() : base("The service is blocked and cannot start an operation") { }
    }

    [Serializable]
    public class RebootPendingException : Exception
    {
        public RebootPendingException(string message) : base(message) { }
    }

    [Serializable]
    public class WaitingForRebootException : Exception
    {
        public WaitingForRebootException(string message) : base(message) { }
    }

    /// <summary>Thrown when progress is written outside an access scope.</summary>
    [Serializable]
    public class AccessDeniedException : Exception
    {
        public AccessDeniedException() : base("Progress can only be changed inside an access scope") { }
    }
}
