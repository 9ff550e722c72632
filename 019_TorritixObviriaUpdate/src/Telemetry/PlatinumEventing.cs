using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.Obviria.UpdateTelemetry
{
    /// <summary>One telemetry event as it is posted (JSON).</summary>
    [DataContract]
    public sealed class TelemetryEvent
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string Application { get; set; }
        [DataMember] public string ApplicationVersion { get; set; }
        [DataMember] public string Value { get; set; }
        [DataMember] public string Time { get; set; }
    }
}

namespace Torritix.Obviria.UpdateTelemetry.Platinum
{
    /// <summary>
    /// Sends the service's telemetry events to the telemetry endpoint (setting
    /// Eventing/TelemetryUrl); an event that cannot be sent is kept in the holding folder.
    /// </summary>
    public sealed class PlatinumEventing : IDisposable
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PlatinumEventing));
        private readonly string _Application;
        private readonly string _Version;
        private readonly string _HoldingDirectory;
        private readonly IWebProxy _Proxy;

        public PlatinumEventing(string application, string version, string holdingDirectory, IWebProxy proxy)
        {
            _Application = application;
            _Version = version;
            _HoldingDirectory = holdingDirectory;
            _Proxy = proxy;
        }

        public void SendApplicationOneTimePing() => Send("ApplicationOneTimePing", null);

        public void SendRingIdAssignedEvent(string ringId) => Send("RingIdAssigned", ringId);

        private void Send(string name, string value)
        {
            var telemetryEvent = new TelemetryEvent
            {
                Name = name, Application = _Application, ApplicationVersion = _Version, Value = value,
                Time = DateTime.UtcNow.ToString("o")
            };
            byte[] body;
            using (var memory = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(TelemetryEvent)).WriteObject(memory, telemetryEvent);
                body = memory.ToArray();
            }

            try
            {
                var request = (HttpWebRequest) WebRequest.Create((string) ServiceCfg.Eventing.TelemetryUrl);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Proxy = _Proxy;
                using (var stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
                using (request.GetResponse())
                {
                }
            }
            catch (Exception e)
            {
                _Logger.Warn($"Telemetry event {name} was not sent: {e.Message}; it is kept in {_HoldingDirectory}");
                Directory.CreateDirectory(_HoldingDirectory);
                File.WriteAllBytes(Path.Combine(_HoldingDirectory, Guid.NewGuid() + ".json"), body);
            }
        }

        public void Dispose()
        {
        }
    }
}
