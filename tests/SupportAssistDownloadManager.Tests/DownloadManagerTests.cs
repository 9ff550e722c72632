using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FileServer;
using log4net.Appender;
using log4net.Config;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.SupportAssistDownloadManager;
using Unity;
using Xunit;

public class DownloadManagerTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "dm-tests-" + Guid.NewGuid().ToString("N"));
    private readonly HttpsFileServer _server;

    public DownloadManagerTests()
    {
        Directory.CreateDirectory(_folder);
        _server = new HttpsFileServer(_folder, new X509Certificate2(CertificateUtility.GetCertificate(Path.Combine(Path.GetTempPath(), "file-server.pfx"), "127.0.0.1"), string.Empty));
        _server.Start();
        Constants.ProxyType = Constants.EProxyType.none;
        Constants.Proxy = null;
        Constants.IsUserProxy = false;
        DownloadManager.RetryDownload();
    }

    public void Dispose()
    {
        _server.Dispose();
        Directory.Delete(_folder, true);
    }

    private byte[] ServedFile(string name, int size)
    {
        var bytes = new byte[size];
        new Random(size).NextBytes(bytes);
        File.WriteAllBytes(Path.Combine(_folder, name), bytes);
        return bytes;
    }

    private string Url(string name) => "https://127.0.0.1:" + _server.Port + "/" + name;

    private string Target => Path.Combine(_folder, "downloaded.bin");

    private static string RunProgram(string stdin, params string[] args)
    {
        TextReader input = Console.In;
        TextWriter output = Console.Out;
        var printed = new StringWriter();
        try
        {
            Console.SetIn(new StringReader(stdin + Environment.NewLine));
            Console.SetOut(printed);
            Program.Main(args);
        }
        finally
        {
            Console.SetIn(input);
            Console.SetOut(output);
        }
        return printed.ToString().Trim();
    }

    private static string ProxyJson(int port) => "{\"ProxyAddress\":\"127.0.0.1\",\"ProxyPort\":" + port + "}";

    private const string ProxiedHost = "files.torritix.test"; // only the tests' proxy knows it (as 127.0.0.1)

    /// <summary>A second server for ProxiedHost, with a self-signed certificate naming it.</summary>
    private HttpsFileServer ProxiedServer()
    {
        var random = new SecureRandom();
        var keys = new RsaKeyPairGenerator();
        keys.Init(new KeyGenerationParameters(random, 2048));
        AsymmetricCipherKeyPair pair = keys.GenerateKeyPair();
        var generator = new X509V3CertificateGenerator();
        var name = new X509Name("CN=" + ProxiedHost);
        generator.SetSerialNumber(BigInteger.ProbablePrime(120, random));
        generator.SetIssuerDN(name);
        generator.SetSubjectDN(name);
        generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
        generator.SetNotAfter(DateTime.UtcNow.AddDays(1));
        generator.SetPublicKey(pair.Public);
        generator.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(new GeneralName(GeneralName.DnsName, ProxiedHost)));
        var store = new Pkcs12StoreBuilder().Build();
        store.SetKeyEntry("server", new AsymmetricKeyEntry(pair.Private), new[] { new X509CertificateEntry(generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", pair.Private, random))) });
        var pfx = new MemoryStream();
        store.Save(pfx, new char[0], random);
        var server = new HttpsFileServer(_folder, new X509Certificate2(pfx.ToArray(), string.Empty));
        server.Start();
        return server;
    }

    [Theory]
    [InlineData(7 * 1024 * 1024 + 12345, true)] // two 3 MB segments and the rest
    [InlineData(2 * 3 * 1024 * 1024 + 1, true)] // the first segment's extra byte leaves no rest
    [InlineData(1024 * 1024 + 7, false)] // no Accept-Ranges: one whole-file request
    public void DownloadsTheFileWholeOrInSegmentsByteForByte(int size, bool ranges)
    {
        _server.AcceptRanges = ranges;
        byte[] expected = ServedFile("file.bin", size);

        WebExceptionStatus status = new DownloadManager().DownLoad(Url("file.bin"), Target);

        Assert.Equal(WebExceptionStatus.Success, status);
        Assert.Equal(expected, File.ReadAllBytes(Target));
    }

    [Fact]
    public void ProgramSendsEveryRequestThroughTheProxyGivenOnStandardInput()
    {
        byte[] expected = ServedFile("viaproxy.bin", 4 * 1024 * 1024);
        using (HttpsFileServer server = ProxiedServer())
        using (var proxy = new TunnelProxy(int.MaxValue))
        {
            string printed = RunProgram(ProxyJson(proxy.Port), "https://" + ProxiedHost + ":" + server.Port + "/viaproxy.bin", Target);

            Assert.Equal("Success,False", printed);
            Assert.Equal(expected, File.ReadAllBytes(Target));
            Assert.Equal(3, proxy.Requests.Count); // first request and two segments
            Assert.All(proxy.Requests, line => Assert.Equal("CONNECT " + ProxiedHost + ":" + server.Port + " HTTP/1.1", line));
        }
    }

    [Fact]
    public void SegmentsThatCannotConnectAreTriedThreeTimesThenTheStatusIsPrinted()
    {
        ServedFile("lost.bin", 4 * 1024 * 1024);
        var log = new MemoryAppender();
        BasicConfigurator.Configure(log);
        using (HttpsFileServer server = ProxiedServer())
        using (var proxy = new TunnelProxy(1)) // the network goes after the first response
        {
            string printed = RunProgram(ProxyJson(proxy.Port), "https://" + ProxiedHost + ":" + server.Port + "/lost.bin", Target);

            Assert.Equal("ConnectFailure,True", printed);
            Assert.Equal(3, log.GetEvents().Count(e => e.RenderedMessage.StartsWith("DownLoad not successful. Status: ConnectFailure")));
        }
    }

    [Fact]
    public void AServerWhoseCertificateIsNotTrustedIsRefused()
    {
        ServedFile("secret.bin", 1000);
        string[] trusted = CertificateUtility.TrustedNames;
        CertificateUtility.TrustedNames = new[] { ".example.org" };
        try
        {
            WebExceptionStatus status = new DownloadManager().DownLoad(Url("secret.bin"), Target);

            Assert.NotEqual(WebExceptionStatus.Success, status);
            Assert.False(File.Exists(Target));
        }
        finally
        {
            CertificateUtility.TrustedNames = trusted;
        }
    }

    [Fact]
    public void TheDownloadManagerResolvedThroughTheAgentsInterfaceDownloadsTheWholeFile()
    {
        byte[] expected = ServedFile("agent.bin", 3 * 1024 * 1024 + 5);
        var container = new UnityContainer();
        container.RegisterType<Torritix.Services.SupportAssist.DownloadManager.IDownloadManager, DownloadManager>();

        WebExceptionStatus status = container.Resolve<Torritix.Services.SupportAssist.DownloadManager.IDownloadManager>().DownLoad(Url("agent.bin"), Target);

        Assert.Equal(WebExceptionStatus.Success, status);
        Assert.Equal(expected, File.ReadAllBytes(Target));
    }

    /// <summary>
    /// An HTTP proxy on 127.0.0.1 that tunnels CONNECT requests to this machine; after the given number of tunnels it stops listening.
    /// </summary>
    private sealed class TunnelProxy : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private int _left;

        public TunnelProxy(int tunnels)
        {
            _left = tunnels;
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port { get; }

        public System.Collections.Concurrent.ConcurrentQueue<string> Requests { get; } = new System.Collections.Concurrent.ConcurrentQueue<string>();

        public void Dispose() => _listener.Stop();

        private void Accept()
        {
            while (_left-- > 0)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); } catch (Exception) { return; }
                NetworkStream stream = client.GetStream();
                var head = new StringBuilder();
                while (!head.ToString().EndsWith("\r\n\r\n")) head.Append((char)stream.ReadByte());
                string line = head.ToString().Split('\r')[0];
                Requests.Enqueue(line);
                string[] target = line.Split(' ')[1].Split(':');
                var server = new TcpClient("127.0.0.1", int.Parse(target[1])); // every host is this machine
                byte[] ok = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                stream.Write(ok, 0, ok.Length);
                Task.WhenAny(stream.CopyToAsync(server.GetStream()), server.GetStream().CopyToAsync(stream))
                    .ContinueWith(t => { client.Close(); server.Close(); });
            }
            _listener.Stop();
        }
    }
}
