using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using pelveRex.Common.Client.Core;
using Stubs.CatalogServer;
using Xunit;

// The settings the code reads are static; tests that set them must not overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace pelveRex.Common.Client.Drivers.Tests
{
    [CollectionDefinition("catalog")]
    public class CatalogCollection : ICollectionFixture<CatalogFixture>
    {
    }

    /// <summary>
    /// Starts the catalog stand-in on a free loopback port with the shipped catalog and points
    /// DorreRaConfig at it.
    /// </summary>
    public sealed class CatalogFixture : IDisposable
    {
        private readonly CatalogServer _server;

        public CatalogFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var folder = Path.GetDirectoryName(new Uri(typeof(CatalogFixture).Assembly.CodeBase).LocalPath);
            _server = new CatalogServer(Path.Combine(folder, "catalog"), port);
            _server.Start();
            DorreRaConfig.Url = _server.Url;
            DorreRaConfig.DriversDownloadLocation = "http://127.0.0.1/downloads/{0}";
        }

        public void Dispose()
        {
            _server.Dispose();
        }
    }
}
