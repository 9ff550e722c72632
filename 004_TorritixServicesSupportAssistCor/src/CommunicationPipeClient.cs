using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Services.SupportAssist.CommunicationPipe
{
    /// <summary>
    /// A local client's end of the agent's pipe; received messages are raised on a reader thread.
    /// </summary>
    public class CommunicationPipeClient : ICommunicationPipeClient
    {
        private const int ConnectTimeoutMilliseconds = 5000;
        private readonly object _writeLock = new object();
        private NamedPipeClientStream _pipe;

        public CommunicationPipeClient()
            : this(PipeFraming.DefaultPipeName)
        {
        }

        public CommunicationPipeClient(string pipeName)
        {
            PipeName = pipeName;
        }

        public event EventHandler<MessageEventArguments> OnMessageReceived;

        public event EventHandler<EventArgs> OnPipeClosed;

        public string PipeName { get; private set; }

        public bool IsConnected
        {
            get { return _pipe != null && _pipe.IsConnected; }
        }

        public void Connect()
        {
            _pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut);
            _pipe.Connect(ConnectTimeoutMilliseconds);
            var pipe = _pipe;
            new Thread(() => ReadLoop(pipe)) { IsBackground = true, Name = "CommunicationPipeClient" }.Start();
        }

        public Task SendMessage(string message)
        {
            if (!IsConnected)
            {
                throw new IOException("The pipe is not connected");
            }
            byte[] frame = PipeFraming.Frame(message);
            lock (_writeLock)
            {
                _pipe.Write(frame, 0, frame.Length);
                _pipe.Flush();
            }
            return Task.FromResult(0);
        }

        public void Disconnect()
        {
            _pipe?.Dispose();
        }

        private void ReadLoop(NamedPipeClientStream pipe)
        {
            try
            {
                string message;
                while ((message = PipeFraming.Read(pipe)) != null)
                {
                    OnMessageReceived?.Invoke(this, new MessageEventArguments(message));
                }
            }
            catch (Exception)
            {
                // A closed or broken pipe ends the loop.
            }
            OnPipeClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
