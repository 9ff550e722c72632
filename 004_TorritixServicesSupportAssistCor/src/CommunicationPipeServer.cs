using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Services.SupportAssist.Logger;

namespace Torritix.Services.SupportAssist.CommunicationPipe
{
    /// <summary>
    /// The agent's end of the pipe: each client is served on its own thread; each message received is raised and
    /// handed to the request communicator, which answers through SendMessage.
    /// </summary>
    public class CommunicationPipeServer : ICommunicationPipeServer
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(CommunicationPipeServer));
        private readonly IApiMessageCommunicator _communicator;
        private readonly object _writeLock = new object();
        private NamedPipeServerStream _current;

        /// <summary>
        /// The client served by the calling thread; replies go to it (else to the client that connected last).
        /// </summary>
        [ThreadStatic]
        private static NamedPipeServerStream _threadPipe;
        private Thread _thread;
        private volatile bool _running;

        public CommunicationPipeServer(IApiMessageCommunicator communicator)
            : this(communicator, PipeFraming.DefaultPipeName)
        {
        }

        public CommunicationPipeServer(IApiMessageCommunicator communicator, string pipeName)
        {
            _communicator = communicator;
            PipeName = pipeName;
        }

        public event EventHandler<MessageEventArguments> OnMessageReceived;

        public string PipeName { get; private set; }

        public bool IsConnected
        {
            get { var pipe = _current; return pipe != null && pipe.IsConnected; }
        }

        public void Start()
        {
            if (_running) return;
            _running = true;
            _thread = new Thread(Serve) { IsBackground = true, Name = "CommunicationPipeServer" };
            _thread.Start();
            Logger.Info("Communication pipe server started on " + PipeName);
        }

        public void Stop()
        {
            _running = false;
            try
            {
                // Unblocks a pending wait for a client.
                using (var wake = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut))
                {
                    wake.Connect(500);
                }
            }
            catch (Exception)
            {
            }
            _thread?.Join(2000);
            Logger.Info("Communication pipe server stopped");
        }

        public Task SendMessage(string message)
        {
            return Write(PipeFraming.Frame(message));
        }

        public Task SendByteMessage(byte[] message)
        {
            return Write(PipeFraming.Frame(message));
        }

        private Task Write(byte[] frame)
        {
            var pipe = _threadPipe ?? _current;
            if (pipe == null || !pipe.IsConnected)
            {
                throw new IOException("No client is connected to the pipe");
            }
            lock (_writeLock)
            {
                pipe.Write(frame, 0, frame.Length);
                pipe.Flush();
            }
            return Task.FromResult(0);
        }

        private NamedPipeServerStream CreateInstance()
        {
            return new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte);
        }

        /// <summary>
        /// Accepts clients; the next instance is made before a client is handed to its own thread, so the pipe
        /// stays open for the clients that follow.
        /// </summary>
        private void Serve()
        {
            NamedPipeServerStream next = null;
            try
            {
                next = CreateInstance();
                while (_running)
                {
                    NamedPipeServerStream pipe = next;
                    pipe.WaitForConnection();
                    if (!_running)
                    {
                        pipe.Dispose();
                        break;
                    }
                    next = CreateInstance();
                    new Thread(() => Handle(pipe)) { IsBackground = true, Name = "CommunicationPipeClientHandler" }.Start();
                }
            }
            catch (Exception ex)
            {
                if (_running) Logger.Error("Communication pipe server error", ex);
            }
        }

        private void Handle(NamedPipeServerStream pipe)
        {
            _threadPipe = pipe;
            _current = pipe;
            try
            {
                using (pipe)
                {
                    string message;
                    while ((message = PipeFraming.Read(pipe)) != null)
                    {
                        OnMessageReceived?.Invoke(this, new MessageEventArguments(message));
                        if (_communicator != null && !_communicator.ExecuteRequest(this, message))
                        {
                            Logger.Warn("Pipe request was not executed: " + message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Communication pipe client error", ex);
            }
            finally
            {
                _threadPipe = null;
            }
        }
    }
}
