// Stand-in for the BI usage-data server that 044 (BusinessIntelligenceTransfer) posts to: listens on
// http://127.0.0.1:{port}/bi/, reads the posted BITrackingClientEncryptedData (protobuf) and the report in
// its Package, and answers 200 with the control settings (ControlCodeDto JSON) when the report is whole,
// or 400 when it is not (unreadable, no signature, track ids that differ, no events, or a refused track).
// GET answers 200 (the reachability probe).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Threading;
using BusinessIntelligence.ProtoBuf;
using TellaVik.Statistics.ControlConfig;

namespace Stubs.BIServer
{
    public sealed class BIServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private Thread _thread;

        public BIServer(int port)
        {
            Url = string.Format("http://127.0.0.1:{0}/bi/", port);
            _listener.Prefixes.Add(Url);
        }

        /// <summary>The address to give the "BIServerUrl" setting.</summary>
        public string Url { get; }

        /// <summary>The settings handed to clients whose report carries an older config version (Code2).</summary>
        public ControlCodeDto Control { get; set; } = new ControlCodeDto { ConfigVersion = 1 };

        /// <summary>Track ids whose uploads are refused.</summary>
        public HashSet<string> RefusedTracks { get; } = new HashSet<string>();

        /// <summary>The reports accepted so far.</summary>
        public ConcurrentQueue<BITrackingClientReportData> Received { get; } = new ConcurrentQueue<BITrackingClientReportData>();

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("BIServer: " + ex.Message);
                    context.Response.StatusCode = 500;
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            if (context.Request.HttpMethod != "POST")
            {
                context.Response.StatusCode = 200;
                return;
            }

            BITrackingClientEncryptedData envelope;
            BITrackingClientReportData report;
            try
            {
                envelope = ProtoBuf.Serializer.Deserialize<BITrackingClientEncryptedData>(context.Request.InputStream);
                report = ProtoBuf.Serializer.Deserialize<BITrackingClientReportData>(new MemoryStream(Convert.FromBase64String(envelope.Package)));
            }
            catch (Exception)
            {
                context.Response.StatusCode = 400;
                return;
            }

            if (string.IsNullOrEmpty(envelope.Code) || envelope.Track_ID != report.Track_ID
                || !report.BITrackingEventGroups.Any(g => g.Client_Events.Count > 0) || RefusedTracks.Contains(report.Track_ID))
            {
                context.Response.StatusCode = 400;
                return;
            }

            Received.Enqueue(report);
            context.Response.StatusCode = 200;
            int.TryParse(report.Code2, out int clientVersion);
            if (clientVersion < Control.ConfigVersion)
            {
                var json = new MemoryStream();
                new DataContractJsonSerializer(typeof(ControlCodeDto)).WriteObject(json, Control);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(json.ToArray(), 0, (int)json.Length);
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 47044;
            using (BIServer server = new BIServer(port))
            {
                server.Start();
                Console.WriteLine("BI stand-in listening on " + server.Url + " (Ctrl+C to stop)");
                while (true)
                {
                    Thread.Sleep(5000);
                    while (server.Received.TryDequeue(out BITrackingClientReportData report))
                    {
                        Console.WriteLine("received " + report.Track_ID + ": " + report.BITrackingEventGroups.Sum(g => g.Client_Events.Count) + " events");
                    }
                }
            }
        }
    }
}
