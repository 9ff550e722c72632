/*
 * Tracks update operations so that only one runs at a time, and keeps each finished one readable
 * for a minute, working with the shared service state monitor. Start records the operation as
 * current and marks the service busy. It also attaches a continuation that runs on completion: it
 * copies the outcome into the monitor, sets the state to Available and schedules the entry's
 * removal. Queries first check the monitor. A Ready monitor gives a fixed progress or result, a
 * Blocked one gives built-up progress, and otherwise the tracked operation answers. Every public
 * member and the expiry step use one lock.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Update.Operations;

namespace Torritix.Obviria.Update
{
    internal sealed class OperationContainer
    {
        // A result expires one minute after its operation has completed
        static readonly TimeSpan RESULT_EXPIRATION_INTERVAL = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Keyed by operation id. Start adds an entry and it is removed one minute after its task
        /// finishes, so an older completed entry can briefly sit beside a newer current one.
        /// </summary>
        readonly Dictionary<Guid, Operation> _GuidToOperation;
        /// <summary>
        /// Guards the dictionary and the current id for every public member and for the delayed
        /// removal, which runs after the timer task completes.
        /// </summary>
        readonly object _AccessSync = new object();

        /// <summary>
        /// Guid.Empty until the first Start. It is reset to Guid.Empty only when the expiring entry
        /// is still the current one, so a newer operation keeps its id.
        /// </summary>
        Guid _CurrentOperationId;

        /// <summary>
        /// Returned whenever the monitor reports Ready: item 1 of 1 in the Initialize stage, at
        /// full stage and overall completion, flagged completed, not faulted or canceled, with no
        /// exception.
        /// </summary>
        static readonly OperationProgress _ReadyProgress = new OperationProgress(ServiceBlockedException.SERVICE_BLOCKED_GUID, "Service", "Initialize", "Initialize",
            0, 0, 1, 1, ProgressStage.Initialize, 1f, 1f, false, false, false, true, null);

        /// <summary>
        /// Result that GetResult hands out while the monitor is Ready; the internal constructor
        /// means only this assembly can create it.
        /// </summary>
        [System.Runtime.Serialization.DataContract]
        public class ReadyResult : OperationResult
        {
            internal ReadyResult() { }
        }

        /// <summary>
        /// True while the monitor is Ready. Otherwise it is the current operation's completion, or
        /// null when no operation is tracked, for example after its entry expired.
        /// </summary>
        public bool? IsCompleted
        {
            get
            {
                lock (_AccessSync)
                {
                    var monitor = StateMonitorFactory.GetInstance();

                    if(monitor.IsReady)
                    {
                        return true;
                    }

                    Operation operation;
                    return _GuidToOperation.TryGetValue(_CurrentOperationId, out operation) ? operation.IsCompleted : default(bool?);
                }
            }
        }

        /// <summary>
        /// Null unless the current operation finished without a fault or cancellation and produced
        /// an ApplyOperationResult; only then is its reboot flag reported.
        /// </summary>
        public bool? IsRebootRequired
        {
            get
            {
                lock (_AccessSync)
                {
                    Operation operation;
                    ApplyOperationResult applyResult;
                    return _GuidToOperation.TryGetValue(_CurrentOperationId, out operation) &&
                        operation.IsCompleted && !operation.IsFaulted && !operation.IsCanceled &&
                        (applyResult = operation.Result as ApplyOperationResult) != null ?
                        applyResult.IsRebootRequired : default(bool?);
                }
            }
        }

        public OperationContainer()
        {
            _GuidToOperation = new Dictionary<Guid, Operation>();
            _CurrentOperationId = Guid.Empty;
        }

        /// <summary>
        /// Throws ServiceBlockedException when the monitor is blocked, unless overrideState is set,
        /// and InvalidOperationException while the current operation has not completed. A completed
        /// or expired current operation may be replaced.
        /// </summary>
        public Guid Start(Operation operation, bool overrideState = false)
        {
            lock (_AccessSync)
            {
                var monitor = StateMonitorFactory.GetInstance();

                // If overriding the state, do not check for the blocked state
                if (!overrideState && monitor.IsBlocked)
                {
                    throw new ServiceBlockedException();
                }

                Operation currentOperation;
                if (!_GuidToOperation.TryGetValue(_CurrentOperationId, out currentOperation) || currentOperation.IsCompleted)
                {
                    // Set appropriate service state
                    if(!ServiceStateMonitor.IsSelfUpdate(monitor.CurrentServiceState))
                    {
                        // During a self update the service state is left as it is; otherwise the
                        // monitor becomes busy with a text naming the operation type, owner,
                        // version and id.
                        monitor.SetBusy(String.Format("{0} = {1}, {2} = {3}, {4} = {5}, {6} = {7}",
                            "Operation Name", operation.GetType().Name,
                            "Owner", operation.ApplicationInfo.Name,
                            "Service Version", operation.ApplicationInfo.Version,
                            "Operation ID", operation.Id));
                    }

                    // Captured so that the delayed removal targets this operation even after
                    // _CurrentOperationId has moved on.
                    var newOperationId = operation.Id;
                    // ExecuteSynchronously runs this on the thread that completes the operation's
                    // task, outside the lock. It touches the dictionary only after the one-minute
                    // delay, so the Add below runs well before the removal.
                    operation.Start().ContinueWith(delegate(Task<Operation> task)
                    {
                        // Always create a new synchronized view so that the spawned operation will have one
                        monitor.CreateSynchronizedView();
                        try
                        {
                            // The outcome flags are written inside a synchronized view opened for
                            // this continuation, and the finally closes the view even if a setter
                            // throws.
                            monitor.ProgressCompleted = operation.IsCompleted;
                            monitor.ProgressFaulted = operation.IsFaulted;
                            monitor.ProgressCanceled = operation.IsCanceled;

                            // Set the appropriate service state
                            if (!ServiceStateMonitor.IsSelfUpdate(monitor.CurrentServiceState))
                            {
                                // Set service state even if cancel is requested; Available (not Ready,
                                // which stands for "no operation tracked") keeps the result readable
                                monitor.CurrentServiceState = ServiceStateMonitor.ServiceStates.Available;
                            }
                        }
                        finally
                        {
                            monitor.CloseSynchronizedView();
                        }

                        // One minute after completion the entry is dropped, and later GetProgress
                        // or GetResult calls for this id throw InvalidOperationException.
                        var timer = Task.Delay(RESULT_EXPIRATION_INTERVAL);
                        timer.ContinueWith(delegate
                        {
                            lock (_AccessSync)
                            {
                                _GuidToOperation.Remove(newOperationId);
                                if (newOperationId.Equals(_CurrentOperationId))
                                {
                                    _CurrentOperationId = Guid.Empty;
                                }
                            }
                        });
                    }, TaskContinuationOptions.ExecuteSynchronously);

                    // Recorded as current only after the continuation is attached. Dictionary.Add
                    // throws ArgumentException if an entry with the same id has not yet expired.
                    _GuidToOperation.Add(_CurrentOperationId = newOperationId, operation);
                }
                else
                {
                    throw new InvalidOperationException("Unable to start an operation because another one is in progress");
                }
            }

            return operation.Id;
        }

        /// <summary>
        /// A Ready monitor gives the fixed progress. A Blocked one gives built-up progress: in a
        /// self update the Apply stage, with both completions from GetBlockedProgress, otherwise
        /// the Initialize stage at 0.1. In all other cases the current operation reports, and a
        /// missing entry throws.
        /// </summary>
        public OperationProgress GetProgress()
        {
            lock (_AccessSync)
            {
                var monitor = StateMonitorFactory.GetInstance();
                if (monitor.IsReady)
                {
                    return _ReadyProgress;
                }

                if (monitor.IsBlocked)
                {
                    var serviceState = monitor.CurrentServiceState;
                    var overallCompletion = ServiceStateMonitor.GetBlockedProgress(serviceState);
                    if (ServiceStateMonitor.IsSelfUpdate(serviceState))
                    {
                        return new OperationProgress(ServiceBlockedException.SERVICE_BLOCKED_GUID, "Service", "Self Update", "Self Update",
                            0, 0, 1, 1, ProgressStage.Apply, overallCompletion, overallCompletion, false, false, false, false, null);
                    }
                    else
                    {
                        return new OperationProgress(ServiceBlockedException.SERVICE_BLOCKED_GUID, "Service", "Initialize", "Initialize",
                            0, 0, 1, 1, ProgressStage.Initialize, 0.1f, 0.1f, false, false, false, false, null);
                    }
                }

                var id = _CurrentOperationId;
                Operation operation;
                if (!_GuidToOperation.TryGetValue(id, out operation))
                {
                    throw new InvalidOperationException(String.Format("Operation {0} was either not started or completed and the result had been expired", id));
                }
                return operation.GetProgress();
            }
        }

        /// <summary>
        /// Unlike the parameterless overload, this does not check for a blocked monitor, so the
        /// named operation's own progress is returned.
        /// </summary>
        public OperationProgress GetProgress(Guid operationId)
        {
            lock (_AccessSync)
            {
                if (StateMonitorFactory.GetInstance().IsReady)
                {
                    return _ReadyProgress;
                }

                Operation operation;
                if (!_GuidToOperation.TryGetValue(operationId, out operation))
                {
                    throw new InvalidOperationException(String.Format("Operation {0} was either not started or completed and the result had been expired", operationId));
                }

                return operation.GetProgress();
            }
        }

        /// <summary>
        /// Checks no monitor state and throws when no current operation is tracked.
        /// </summary>
        public OperationRequest GetRequest()
        {
            lock (_AccessSync)
            {
                var id = _CurrentOperationId;
                Operation operation;
                if (!_GuidToOperation.TryGetValue(id, out operation))
                {
                    throw new InvalidOperationException(String.Format("Operation {0} was either not started or completed and the result had been expired", id));
                }
                return operation.OperationRequest;
            }
        }

        /// <summary>
        /// A Ready monitor gives a new ReadyResult on each call; otherwise the named operation's
        /// Result is returned, and the call throws once the entry has expired.
        /// </summary>
        public OperationResult GetResult(Guid operationId)
        {
            lock (_AccessSync)
            {
                if (StateMonitorFactory.GetInstance().IsReady)
                {
                    return new ReadyResult();
                }

                Operation operation;
                if (!_GuidToOperation.TryGetValue(operationId, out operation))
                {
                    throw new InvalidOperationException(String.Format("Operation {0} was either not started or completed and the result had been expired", operationId));
                }
                return operation.Result;
            }
        }

        /// <summary>
        /// Available is the state set after an operation completes, so nothing is canceled then.
        /// Only the application that started the current operation may cancel it; with no tracked
        /// operation the call returns silently.
        /// </summary>
        public void Cancel(string applicationName)
        {
            lock (_AccessSync)
            {
                var monitor = StateMonitorFactory.GetInstance();

                // The operation is not available, canceling is no-op
                if (monitor.IsAvailable)
                {
                    return;
                }

                // If blocked ...
                if (monitor.IsBlocked)
                {
                    throw new ServiceBlockedException();
                }

                Operation operation;
                if (_GuidToOperation.TryGetValue(_CurrentOperationId, out operation))
                {
                    if (operation.ApplicationName == applicationName)
                    {
                        operation.Cancel();

                        // Set the state to indicate that cancel is requested, but 
                        // maintain the internal ready/busy state until the operation is complete ...
                        monitor.ProgressCancelRequested = true;
                    }
                    else
                    {
                        throw new InvalidOperationException("Unable to cancel the operation because it was started by different client");
                    }
                }
            }
        }
    }
}
