using System;
using System.Configuration;
using System.Threading;
using Migration;

namespace CalvaDexController
{
    /// <summary>Raised when the paired PC has identified itself within the pairing timeout.</summary>
    public delegate void CodeValidatedHandler(string vendor, string deviceName, string sid, DeviceKind role);

    /// <summary>
    /// After a pairing, waits (setting NewPcPairingTimeoutSeconds) for the other PC to answer the
    /// system information exchange; its answer validates the pairing, no answer fails it.
    /// </summary>
    public abstract class PairingTimeout : IDisposable
    {
        private static readonly ILogger log = LogManager.Instance.GetLogger(string.Empty);
        private readonly SystemInfoFetcher fetcher = new SystemInfoFetcher();
        private Timer timer;
        private DeviceKind role;
        private int finished;

        public event CodeValidatedHandler CodeValidated;

        protected abstract DeviceKind Kind { get; }

        public void Start(DeviceKind role)
        {
            this.role = role;
            int seconds;
            if (!int.TryParse(ConfigurationManager.AppSettings["NewPcPairingTimeoutSeconds"], out seconds))
            {
                seconds = 60;
            }
            fetcher.Changed += OnSystemInformation;
            timer = new Timer(OnTimeout, null, seconds * 1000, Timeout.Infinite);
            fetcher.Handle(Kind);
        }

        private void OnSystemInformation(string hostname, string manufacturer, string model, DeviceKind kind)
        {
            if (Interlocked.Exchange(ref finished, 1) == 0)
            {
                CodeValidated?.Invoke(manufacturer, hostname, App.DataTransfer.MigrationInfo.Current.SessionId, role);
            }
        }

        private void OnTimeout(object state)
        {
            if (Interlocked.Exchange(ref finished, 1) == 0)
            {
                log.Error(typeof(PairingTimeout), "The paired PC did not identify itself in time");
                SecureNetworkTransport.Instance?.ReportError(new CdmException(2468, "Pairing timed out", false));
            }
        }

        public void Dispose()
        {
            timer?.Dispose();
            fetcher.Changed -= OnSystemInformation;
            fetcher.Dispose();
        }
    }

    /// <summary>The new PC's pairing timeout: the new PC asks the old PC for its system information.</summary>
    public sealed class NewPcPairingTimeout : PairingTimeout
    {
        protected override DeviceKind Kind => DeviceKind.IMPORT;
    }
}
