/*
 * Declares a disposable service that yields a DirectoryReport for one host and port, or a list of
 * them built from host and address lists.
 */
using System;
using System.Collections.Generic;

namespace Migration
{
    public interface ISessionManager : System.IDisposable
    {
        DirectoryReport CreateConnection(string host, int port, string context);

        System.Collections.Generic.List<DirectoryReport> BuildConnectionList(System.Collections.Generic.List<string> hosts, System.Collections.Generic.List<string> addresses, string context);
    }
}
