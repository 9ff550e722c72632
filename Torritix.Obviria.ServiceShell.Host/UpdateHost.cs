using System;

namespace Torritix.Obviria.ServiceShell.Host
{
    /// <summary>
    /// Hosts the update service (filled in once the update part builds).
    /// </summary>
    public sealed class UpdateHost : IDisposable
    {
        public const string DefaultAddress = "net.tcp://127.0.0.1:8731/Obviria/Update";

        public UpdateHost(string address)
        {
            Address = string.IsNullOrEmpty(address) ? DefaultAddress : address;
        }

        public string Address { get; }

        public void Dispose()
        {
        }
    }
}
