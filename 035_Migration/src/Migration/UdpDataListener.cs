/*
 * Binds a UDP socket to a local address and port, with address reuse and broadcast enabled, and
 * sends datagrams of at most 512 bytes to one remote host and port. Each received datagram is
 * handed to StatusChanged subscribers. Connect must run first, because it creates the socket that
 * SendAsync, the listen loop and StopListening all use. The listen loop awaits one receive at a
 * time and runs each subscriber call on its own thread-pool task, tracked in a concurrent
 * dictionary. It drops datagrams while too many of those tasks are tracked, and it exits after
 * cancellation or disposal, both of which close the socket.
 */
namespace Migration
{
#pragma warning disable 1591

    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;

    public sealed class UdpDataListener : IListeningTransport, IMessageChannel, IDisposable
    {
        #region Fields

        /// <summary>
        /// Invocation list behind StatusChanged, changed only by compare-and-swap and read once per
        /// datagram inside the handler task.
        /// </summary>
        private DataHandler dataReceived;
        private UdpClient udpClientListener;
        private string toIPAddress;
        private int remotePort;
        private IPEndPoint ipEndPoint;
        private string localIPAddress;
        private bool isDisposed;
        /// <summary>
        /// Compared with &lt;=, so up to 11 handler tasks can be tracked: with 10 present, 10 &lt;=
        /// 10 passes and an eleventh is added.
        /// </summary>
        private int maximumTaskCount = 10;
        /// <summary>
        /// Handler tasks keyed by Task.Id; an entry is added right after Task.Run and removed by
        /// that task's continuation.
        /// </summary>
        private readonly ConcurrentDictionary<int, Task> taskList = new ConcurrentDictionary<int, Task>();

        private static readonly ILogger logger = LogManager.Instance.GetLogger(StringHolder.Text);
        private static readonly Type logSourceType = typeof(UdpDataListener);

        #endregion

        #region Events

        public event DataHandler StatusChanged
        {
            // Lock-free subscribe: build the combined delegate from a snapshot and swap it in only
            // if the field still holds that snapshot, otherwise retry, so concurrent subscribers
            // are not lost.
            add
            {
                DataHandler previousHandler;
                DataHandler newHandler;
                do
                {
                    previousHandler = this.dataReceived;
                    newHandler = (DataHandler)Delegate.Combine(previousHandler, value);
                } while (previousHandler != Interlocked.CompareExchange(ref this.dataReceived, newHandler, previousHandler));
            }
            // Same retry pattern as add, using Delegate.Remove; removing a handler that is not
            // subscribed leaves the list unchanged.
            remove
            {
                DataHandler previousHandler;
                DataHandler newHandler;
                do
                {
                    previousHandler = this.dataReceived;
                    newHandler = (DataHandler)Delegate.Remove(previousHandler, value);
                } while (previousHandler != Interlocked.CompareExchange(ref this.dataReceived, newHandler, previousHandler));
            }
        }

        #endregion

        #region Properties

        public string Address
        {
            get
            {
                // Any read throws; callers must not rely on this property.
                throw new NotSupportedException();
            }
        }

        public string Name
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Receive a single datagram and hand it to the subscribers
        /// </summary>
        /// <returns></returns>
        private async Task ListenForData()
        {
            try
            {
                logger.Debug(logSourceType, "ListenForData - START: ReceiveAsync");
                // Completes with exactly one datagram; if the socket is closed while waiting, this
                // throws ObjectDisposedException, handled below.
                var udpReceiveResult = await this.udpClientListener.ReceiveAsync();
                logger.Debug(logSourceType, "ListenForData - END: ReceiveAsync");

                // Checked after the receive, so a datagram over the limit has already been
                // consumed from the socket and is lost.
                if (this.taskList.Count() <= this.maximumTaskCount)
                {
                    byte[] data;

                    logger.Info(logSourceType, "ListenForData - Task limit not reached");

                    if (this.ValidateDataReceived(udpReceiveResult, out data))
                    {
                        logger.Debug(logSourceType, "ListenForData - data received is valid");

                        // Add this receive message handling to a task so we can dump excess messages if this takes too long
                        Task receiveMessageTask = Task.Run(() =>
                        {
                            logger.Debug(logSourceType, "ListenForData - START: data received event");
                            // The field is read when the task runs, so handlers attached after the
                            // datagram arrived still get it; only the sender's IP, without its
                            // port, is passed.
                            this.dataReceived?.Invoke(data, udpReceiveResult.RemoteEndPoint.Address.ToString());
                            logger.Debug(logSourceType, "ListenForData - END: data received event");
                        });

                        // Added before the continuation is attached, so even if the handler
                        // already finished, the removal can only run after this add.
                        this.AddTaskToList(receiveMessageTask.Id, receiveMessageTask);

                        // Runs on any outcome, including a faulted handler; the task's exception
                        // is not inspected here.
                        var continuationTask = receiveMessageTask.ContinueWith(task =>
                        {
                            logger.Debug(logSourceType, "ListenForData - task completed");
                            this.RemoveTaskFromList(task.Id);
                        },
                        TaskScheduler.Default);

                        // Fire and forget
                        continuationTask.ConfigureAwait(false);
                    }
                    else
                    {
                        logger.Warn(logSourceType, "ListenForData - data received is not valid");
                    }
                }
                else
                {
                    logger.Debug(logSourceType, "ListenForData - Maximum task limit reached. Dropping packet");
                }
            }
            catch (ObjectDisposedException)
            {
                // The socket was closed elsewhere; StopListening catches and logs its own
                // exceptions, so repeating it here cannot throw.
                logger.Info(logSourceType, "ListenForData - START: StopListening");
                this.StopListening();
                logger.Info(logSourceType, "ListenForData - END: StopListening");
            }
            catch (SocketException ex)
            {
                // Returns normally, so the listen loop goes on to the next receive.
                logger.Warn(logSourceType, "ListenForData - Caught socket exception ", ex);
            }
        }

        private void RemoveTaskFromList(int taskId)
        {
            Task task;
            // A missing id is simply ignored.
            this.taskList.TryRemove(taskId, out task);
        }

        private void AddTaskToList(int taskId, Task task)
        {
            // Returns false without adding if the id is already present; the result is ignored.
            this.taskList.TryAdd(taskId, task);
        }

        private bool ValidateDataReceived(UdpReceiveResult udpReceiveResult, out byte[] data)
        {
            // Buffers longer than 512 bytes are rejected and exactly 512 is accepted; the accepted
            // array is the receive buffer itself, not a copy.
            logger.Debug(logSourceType, "ValidateDataReceived - checking data length");

            // BCP is UDP 512 max
            if (udpReceiveResult.Buffer.Length > 512)
            {
                logger.Warn(logSourceType, "ValidateDataReceived - packet size greater than 512");
                data = null;
                return false;
            }

            logger.Debug(logSourceType, "ValidateDataReceived - data received is valid");
            data = udpReceiveResult.Buffer;
            return true;
        }

        /// <summary>
        /// Send message to remote host
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public async Task<bool> SendAsync(byte[] data)
        {
            logger.Debug(logSourceType, "SendDataAsync - START:ValidateDataToBeSent");
            // Throws before the socket is touched; Connect must already have created
            // udpClientListener.
            ValidateDataToBeSent(data);
            logger.Debug(logSourceType, "SendDataAsync - END:ValidateDataToBeSent");

            logger.Debug(logSourceType, "SendDataAsync - sending data");
            // The remote port is the same number the socket was bound to locally in Connect.
            // Success always returns true, and send failures surface as exceptions.
            await this.udpClientListener.SendAsync(data, data.Count(), this.toIPAddress, this.remotePort);

            return true;
        }

        /// <summary>
        /// Check the message before it is sent
        /// </summary>
        /// <param name="data"></param>
        private static void ValidateDataToBeSent(byte[] data)
        {
            // An empty array is rejected the same way as null.
            if (data == null ||
                data.Length == 0)
            {
                throw new ArgumentNullException("data");
            }

            // BCP is UDP 512 max
            if (data.Length > 512)
            {
                logger.Warn(logSourceType, "ValidateDataToBeSent - data is too large. Throwing exception");
                throw new ArgumentOutOfRangeException("Data size too large", "data");
            }
        }

        /// <summary>
        /// Binds to localAddress:port (shared with the other discovery sockets on this machine) and
        /// sends to host:port.
        /// </summary>
        public void Connect(string host, int port, string localAddress, CancellationToken cancellationToken)
        {
            this.toIPAddress = host;
            this.remotePort = port;
            this.localIPAddress = localAddress;
            try
            {
                this.udpClientListener = new UdpClient();
                // Must be set before Bind so other sockets on the machine can bind the same
                // address and port.
                this.udpClientListener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                this.udpClientListener.EnableBroadcast = true;
                // IPAddress.Parse throws FormatException for a malformed address, which the filter
                // below catches.
                this.ipEndPoint = new IPEndPoint(IPAddress.Parse(localAddress), port);
                this.udpClientListener.Client.Bind(this.ipEndPoint);
            }
            catch (Exception ex) when (ex is SocketException || ex is FormatException)
            {
                logger.Warn(logSourceType, "Connect - can not bind to " + localAddress, ex);
                // Both bind and parse failures become one exception type, and the original is only
                // logged; udpClientListener stays assigned but unbound.
                throw new IxviDex.Exceptions.InvalidLocalEndPointException();
            }
        }

        /// <summary>
        /// Start the local listener
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task StartListenerAsync(CancellationToken cancellationToken)
        {
            // Returns without starting the loop or closing the socket.
            if (cancellationToken.IsCancellationRequested)
            {
                logger.Info(logSourceType, "StartListener - Cancellation requested. Stop processing");
                return;
            }

            // The returned task completes only when the listen loop exits.
            await Task.Run(async () =>
            {
                logger.Info(logSourceType, "StartListener - START: StartListenLoop");

                await this.StartListenLoop(cancellationToken);

                logger.Info(logSourceType, "StartListener - END: StartListenLoop");
            });
        }

        /// <summary>
        /// The listener loop
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async Task StartListenLoop(CancellationToken cancellationToken)
        {
            // Cancellation closes the socket, which makes the pending ReceiveAsync fail and frees
            // the loop; the registration is released when the loop returns.
            using (cancellationToken.Register(this.StopListening))
            {
                while (true)
                {
                    // Awaited each iteration, so only one receive is pending at a time, while
                    // subscriber handlers keep running on their own tasks.
                    await Task.Run(async () =>
                    {
                        logger.Debug(logSourceType, "StartListener - START: ListenForData");
                        await this.ListenForData();
                        logger.Debug(logSourceType, "StartListener - END: ListenForData");
                    }, cancellationToken);
                    logger.Debug(logSourceType, "StartListener - cancellation requested {0}", cancellationToken.IsCancellationRequested);
                    // The isDisposed check stops the loop after Dispose even when the token was
                    // never cancelled.
                    if (cancellationToken.IsCancellationRequested || this.isDisposed)
                    {
                        logger.Info(logSourceType, "StartListener - START: StopListening");
                        this.StopListening();
                        logger.Info(logSourceType, "StartListener - END: StopListening");
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Close the connection and free the listening port
        /// </summary>
        private void StopListening()
        {
            try
            {
                logger.Info(logSourceType, "StopListening - START:Close");
                // Null when Connect never ran, in which case nothing is closed.
                if (this.udpClientListener != null)
                {
                    try
                    {
                        if (this.udpClientListener.Client != null)
                        {
                            // Shut down and close the underlying socket first; the finally block
                            // closes the UdpClient even if Shutdown throws.
                            this.udpClientListener.Client.Shutdown(SocketShutdown.Both);
                            this.udpClientListener.Client.Close();
                        }
                    }
                    finally
                    {
                        this.udpClientListener.Close();
                    }
                }

                logger.Info(logSourceType, "StopListening - END:Close");
            }
            catch (Exception ex)
            {
                // All exceptions are swallowed, so the cancellation callback, Dispose and
                // ListenForData never see a failure from closing.
                logger.Warn(logSourceType, "StopListening - Caught exception ", ex);
            }
        }

        protected void Dispose(bool disposing)
        {
            // Idempotent: a second call does nothing, and with disposing false the socket is not
            // closed.
            if (!this.isDisposed)
            {
                if (disposing)
                {
                    this.StopListening();
                }
                this.isDisposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Called after the dispose work completes.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
#pragma warning restore 1591
}
