/*
 * Declares a disposable channel with an address and name that sends byte arrays asynchronously and
 * raises a StatusChanged event.
 */
using System;
using System.Threading.Tasks;

namespace Migration
{
    public interface IMessageChannel : IDisposable
    {
        string Address { get; }

        string Name { get; }

        Task<bool> SendAsync(byte[] data);

        event DataHandler StatusChanged;
    }
}
