using System.Threading;

namespace Migration
{
    /// <summary>
    /// Runs a job that can be started, stopped, prioritized and cancelled.
    /// </summary>
    public interface IJobRunner
    {
        /// <summary>
        /// Starts the job.
        /// </summary>
        void Start(CancellationToken cancellationToken);

        /// <summary>
        /// Stops the job.
        /// </summary>
        void Stop();

        /// <summary>
        /// Sets the priority of the job.
        /// </summary>
        void SetPriority(uint priority);

        /// <summary>
        /// Cancels the job.
        /// </summary>
        void Cancel(CancellationToken cancellationToken);

        /// <summary>
        /// Raised when the job has started.
        /// </summary>
        event CodeCallback VerificationCodeGenerated;

        /// <summary>
        /// Raised when the job has stopped.
        /// </summary>
        event AuthFailureHandler PairingFinished;

        /// <summary>
        /// Raised when the job has faulted.
        /// </summary>
        event VoidHandler VerificationCodeRequested;

        /// <summary>
        /// Raised when the job has progressed.
        /// </summary>
        event SimpleCallback Progressed;

        /// <summary>
        /// Raised when the job has completed.
        /// </summary>
        event StatusChangedHandler NoDeviceFound;

        /// <summary>
        /// Raised when the job has been cancelled.
        /// </summary>
        event NotifyCallback TransportCreated;
    }
}
