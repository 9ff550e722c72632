using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Stubs.SignalRServer;
using Torritix.Services.SupportAssist.SupportAssistBrowserHelper;
using Xunit;

public class BrowserHelperTests : IDisposable
{
    private readonly SignalRServer _signalR = SignalRServer.Start(FreePort());
    private readonly HttpListener _agentApi = new HttpListener();
    private readonly string _port;
    private readonly List<string> _calls = new List<string>();
    private readonly List<string> _copies = new List<string>();

    public BrowserHelperTests()
    {
        // The agent's local web API: one of the ports the helper accepts.
        foreach (string port in new[] { "8886", "8885", "8884", "8883" })
        {
            try
            {
                _agentApi.Prefixes.Clear();
                _agentApi.Prefixes.Add("http://127.0.0.1:" + port + "/");
                _agentApi.Start();
                _port = port;
                break;
            }
            catch (HttpListenerException)
            {
            }
        }
        new Thread(AnswerApi) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
        _signalR.Dispose();
        _agentApi.Close();
        foreach (string folder in _copies)
        {
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private void AnswerApi()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = _agentApi.GetContext(); } catch (Exception) { return; }
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            string call = context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + body + " origin=" + context.Request.Headers["origin"];
            lock (_calls) _calls.Add(call);
            byte[] answer = Encoding.UTF8.GetBytes("{\"answer\":\"" + call.Replace("\"", "'") + "\"}");
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }

    private string Relay(string uid, string message)
    {
        Assert.True(_signalR.WaitForClient(uid, TimeSpan.FromSeconds(20)), "the helper did not connect");
        Assert.True(_signalR.SendToClient(uid, message));
        Assert.True(_signalR.ReceivedFromClients.TryTake(out ClientMessage reply, 20000), "no reply over SignalR");
        Assert.Equal(uid, reply.Uid);
        return reply.Data;
    }

    [Theory]
    [InlineData("https://site.example/api/GetStatus?lang=en", "GET /api/GetStatus?lang=en ")]
    [InlineData("https://site.example/api/SetOption?name=a&postdata=%7B%22on%22%3Atrue%7D", "POST /api/SetOption?name=a {\"on\":true}")]
    public void AMessageFromSignalRBecomesACallToTheAgentApiAndItsAnswerGoesBack(string message, string expectedCall)
    {
        string uid = "relay" + Guid.NewGuid().ToString("N");
        SignalRPersistentClient client = SignalRPersistentClient.Instance;
        client.ApplicationConstant.SignalRServerUrl = _signalR.Url;
        client.Initialize(new Dictionary<string, string> { ["id"] = uid, ["port"] = _port });

        string reply = Relay(uid, message);

        string call = expectedCall + " origin=http://browserhelper-agent.example";
        Assert.Equal("{\"answer\":\"" + call.Replace("\"", "'") + "\"}", reply);
        lock (_calls) Assert.Equal(new[] { call }, _calls);
    }

    /// <summary>
    /// Starts the built helper (a copy of it, with the given edition and this test's SignalR stand-in) as the child of a
    /// shell that ends when its standard input closes, as the agent's child ends when the agent does.
    /// </summary>
    private (Process parent, int helper) StartHelperUnderParent(string uid, bool commercial, bool promanage)
    {
        string folder = Path.Combine(Path.GetTempPath(), "bh-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        _copies.Add(folder);
        string bin = Path.GetDirectoryName(typeof(SignalRPersistentClient).Assembly.Location);
        foreach (string file in Directory.GetFiles(bin)) File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        string settings = Path.Combine(folder, "AppSettings.config");
        File.WriteAllText(settings, File.ReadAllText(settings)
            .Replace("key=\"IsCommercial\" value=\"false\"", "key=\"IsCommercial\" value=\"" + commercial.ToString().ToLower() + "\"")
            .Replace("key=\"IsPromanage\" value=\"false\"", "key=\"IsPromanage\" value=\"" + promanage.ToString().ToLower() + "\""));
        string config = Path.Combine(folder, "SupportAssistBrowserHelper.exe.config");
        File.WriteAllText(config, File.ReadAllText(config).Replace("http://127.0.0.1:8090/signalr", _signalR.Url));

        var start = new ProcessStartInfo("/bin/sh", "-c 'mono \"" + folder + "/SupportAssistBrowserHelper.exe\" id=" + uid + " port=" + _port + " & echo $!; read line'")
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        Process parent = Process.Start(start);
        return (parent, int.Parse(parent.StandardOutput.ReadLine()));
    }

    private static bool Running(int pid)
    {
        string stat = "/proc/" + pid + "/stat";
        try
        {
            string text = File.ReadAllText(stat);
            return text.Substring(text.LastIndexOf(')') + 2, 1) != "Z";
        }
        catch (IOException)
        {
            return false;
        }
    }

    private static void EndParent(Process parent)
    {
        parent.StandardInput.Close();
        parent.WaitForExit(10000);
    }

    [Theory]
    [InlineData(false, false, "SupportAssist")]
    [InlineData(true, false, "SupportAssistBusinessClient")]
    [InlineData(false, true, "SupportAssist ProManage")]
    public void TheHelperLogsIntoItsEditionsFolder(bool commercial, bool promanage, string product)
    {
        string uid = "log" + Guid.NewGuid().ToString("N");
        var (parent, helper) = StartHelperUnderParent(uid, commercial, promanage);
        try
        {
            Relay(uid, "https://site.example/api/Log" + uid);
        }
        finally
        {
            EndParent(parent);
        }

        string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), product,
            "Client", "Agent", "logs", "ApplicationLogs", "SupportAssistAgent", "SupportAssistBrowserHelper.log");
        string line = "Data received from SignalR server:https://site.example/api/Log" + uid;
        for (int i = 0; i < 300 && (Running(helper) || !File.Exists(log) || !File.ReadAllText(log).Contains(line)); i++) Thread.Sleep(100);
        Assert.Contains(line, File.ReadAllText(log));
    }

    [Fact]
    public void TheHelperEndsWhenItsParentEnds()
    {
        string uid = "parent" + Guid.NewGuid().ToString("N");
        var (parent, helper) = StartHelperUnderParent(uid, false, false);
        Assert.True(_signalR.WaitForClient(uid, TimeSpan.FromSeconds(20)), "the helper did not connect");
        Thread.Sleep(500);
        Assert.True(Running(helper));

        EndParent(parent);

        for (int i = 0; i < 300 && Running(helper); i++) Thread.Sleep(100);
        Assert.False(Running(helper));
    }
}
