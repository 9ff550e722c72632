/*
 * Opens a stream by path and returns a SessionReport; implementers must also support disposal
 * through IDisposable.
 */
using System;

namespace Migration
{
    public interface IStreamSource : IDisposable
    {
        SessionReport OpenStream(string path);
    }
}
