using CalvaDex.Packets.Logger;
using MimeLio;
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace Migration
{
    [ExcludeFromCodeCoverage]
    public sealed class RemoteLogForwarder : IMonitor
    {
        #region Private Fields

        /// <summary>
        /// Set from SetEnabled; decides whether Start later unhooks the local logger event or the
        /// messaging session events.
        /// </summary>
        private bool _isNewPcCallBackRegistered;

        private bool _isRegistered;

        /// <summary>
        /// Raised while the session is lost so Log drops new messages instead of queueing them.
        /// </summary>
        private bool _isLogForwardingSuspended;

        /// <summary>
        /// Concurrent collection to process the data
        /// </summary>
        private BlockingCollection<LogMessage> _queueCollection = new BlockingCollection<LogMessage>();

        /// <summary>
        /// Held while Log adds to the queue and while Start replaces it, so no line is added to a
        /// disposed queue
        /// </summary>
        private readonly object _queueLock = new object();

        /// <summary>
        /// Reset event that starts sending the queued log messages
        /// </summary>
        private AutoResetEvent _resetEvent = new AutoResetEvent(false);

        /// <summary>
        /// Cancellation token to break the execution
        /// </summary>
        private CancellationTokenSource _cancellationToken = new CancellationTokenSource();

        /// <summary>
        /// Starts signalled so the sender runs until the first session change; reset on disconnect,
        /// set again when the other PC is detected.
        /// </summary>
        private ManualResetEvent _isNetworkConnected = new ManualResetEvent(true);

        /// <summary>
        /// Maximum number of log messages allowed in the logger buffer
        /// </summary>
        private const int MaxQueueSize = 100;

        #endregion Private Fields

        #region Singleton Instance

        private static readonly ILogger TraceLog = LogManager.Instance.GetLogger(StringHolder.Text);
        private static readonly Type logSourceType = typeof(RemoteLogForwarder);

        private static readonly Lazy<RemoteLogForwarder> s_instance =
            new Lazy<RemoteLogForwarder>(() => new RemoteLogForwarder());

        private RemoteLogForwarder()
        {
        }

        public static RemoteLogForwarder Instance
        {
            get
            {
                return s_instance.Value;
            }
        }

        #endregion Singleton Instance

        /// <summary>
        /// Only the old PC (isNewPc false) hooks the local log event and starts the sender task;
        /// the new PC only records the flag.
        /// </summary>
        public void SetEnabled(bool isNewPc)
        {
            _isNewPcCallBackRegistered = isNewPc;

            if (!isNewPc)
            {
                EventBus.Notified += Log;

                //Start a task to send the old PC log to the other PC
                Task taskToSendOldPCLog = Task.Factory.StartNew(TaskToSendOldPCLog);

                //Signal complition of callback
                _isRegistered = true;
            }
        }

        /// <summary>
        /// Despite its name this tears down forwarding: cancels the sender, rebuilds the queue and
        /// events, and unhooks handlers, so a later SetEnabled starts fresh.
        /// </summary>
        public void Start()
        {
            if (_isRegistered)
            {
                //Stop and dispose running tasks
                _cancellationToken.Cancel();
                // Cancel comes first so the sender leaves its blocking Take before the queue under
                // it is disposed.
                lock (_queueLock)
                {
                    _queueCollection.Dispose();

                    //Creating new queue since tasks are ending
                    _queueCollection = new BlockingCollection<LogMessage>();
                }

                _resetEvent.Dispose();
                _resetEvent = new AutoResetEvent(false);

                //Dispose cancellation token and create new token
                _cancellationToken.Dispose();
                _cancellationToken = new CancellationTokenSource();

                _isNetworkConnected.Dispose();
                _isNetworkConnected = new ManualResetEvent(true);

                _isLogForwardingSuspended = false;

                // Unhooks whichever handlers SetEnabled's flag implies; the session events are
                // hooked in Pause, not SetEnabled.
                if (!_isNewPcCallBackRegistered)
                {
                    EventBus.Notified -= Log;
                }
                else
                {
                    if (SecureNetworkTransport.Instance != null)
                    {
                        SecureNetworkTransport.Instance.DeviceConnectionLost -= PCDetectionChanged;
                        SecureNetworkTransport.Instance.DeviceConnectionReEstablished -= OnOtherPCDetected;
                    }
                }

                _isRegistered = false;
            }
        }

        /// <summary>
        /// Hooks the connection events and releases the sender task, which blocks on the reset
        /// event until this is called.
        /// </summary>
        public void Pause()
        {
            SecureNetworkTransport.Instance.DeviceConnectionLost += PCDetectionChanged;
            SecureNetworkTransport.Instance.DeviceConnectionReEstablished += OnOtherPCDetected;

            _resetEvent.Set();
        }

        /// <summary>
        /// Registers the new PC's handler for incoming "Logger" packets, so forwarded lines get
        /// written there.
        /// </summary>
        public void Stop()
        {
            TraceLog.Info(logSourceType, "Registering callback for logger on new PC");
            SecureNetworkTransport.Instance.RequestValue("Logger", ForwardLogFromOtherPc);
            TraceLog.Info(logSourceType, "Callback registered for logger on new PC");
        }

        #region Private Methods

        private void PCDetectionChanged(bool changedFlag)
        {
            _isLogForwardingSuspended = true;
            _isNetworkConnected.Reset();
        }

        private void OnOtherPCDetected(bool changedFlag)
        {
            _isLogForwardingSuspended = false;
            _isNetworkConnected.Set();
        }

        /// <summary>Queues a log message for the other PC.</summary>
        /// <param name="callerMemberName">The name of the logger.</param>
        /// <param name="logLevel">The level.</param>
        /// <param name="messagePattern">The message.</param>
        private void Log(string messagePattern, string callerMemberName, string logLevel)
        {
            // Caps the buffer at MaxQueueSize; at 100 queued messages further lines are dropped,
            // not blocked, so the logging caller waits only for the lock, never for the sender.
            lock (_queueLock)
            if (_queueCollection.Count < MaxQueueSize)
            {
                if (!_isLogForwardingSuspended)
                {
                    LogMessage logMessage = new LogMessage();
                    logMessage.NewPCLoggerKey = callerMemberName;
                    logMessage.LogType = logLevel;
                    logMessage.Line = messagePattern;
                    _queueCollection.Add(logMessage);
                }
            }
        }

        /// <summary>
        /// Handle for incoming log from other PC's
        /// </summary>
        /// <param name="logRequestPacket">The log request packet.</param>
        private void ForwardLogFromOtherPc(PacketBase logRequestPacket)
        {
            // The "Logger" handler only receives LogMessage packets; any other packet type throws
            // here.
            LogMessage logMessage = (LogMessage)logRequestPacket;

            // Lines without a logger name are ignored since no logger can be looked up for them.
            if (!string.IsNullOrWhiteSpace(logMessage.NewPCLoggerKey))
            {
                ILogger logger = LogManager.Instance.GetLogger(logMessage.NewPCLoggerKey);
                logger?.Log(logMessage.LogType, logMessage.Line);
            }
        }

        /// <summary>
        /// Task to send the old PC log to the other PC
        /// </summary>
        private void TaskToSendOldPCLog()
        {
            // Waits for Pause before sending anything, so log lines queue up until then.
            _resetEvent.WaitOne();

            TraceLog.Info(logSourceType, "Start listening for log messages to be sent to other PC.");
            while (!_cancellationToken.IsCancellationRequested)
            {
                // Blocks while the session is down; messages already queued are held, not sent.
                _isNetworkConnected.WaitOne();

                // Take throws OperationCanceledException when Start cancels the token, which ends
                // the task through the exception rather than the loop test.
                LogMessage taskMessage = _queueCollection.Take(_cancellationToken.Token);
                if (taskMessage != null)
                {
                    // Blocks until the other PC answers, so messages go out one at a time in queue
                    // order.
                    SecureNetworkTransport.Instance.ShutDown(taskMessage, true);
                    Thread.Sleep(10);
                }
            }

            TraceLog.Info(logSourceType, "Stop listening for log messages to be sent to other PC.");
        }

        #endregion Private Methods
    }
}
