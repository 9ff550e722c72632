// Stand-in for the record classes of the native TelemetryDotNetStatic library (SWIG proxies).
using System;
using System.Collections.Generic;
using Common;
using Newtonsoft.Json.Linq;

namespace Telemetry
{
    /// <summary>A record as kept by the stand-in: its kind, time and fields.</summary>
    public class StoredRecord
    {
        public string Kind;
        public ulong UtcTimestamp;
        public JObject Content;
    }

    public abstract class RecordBase : IDisposable
    {
        protected RecordBase()
        {
            utcTimestamp = (ulong)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public ulong utcTimestamp { get; private set; }

        internal StoredRecord ToStored()
        {
            return new StoredRecord { Kind = GetType().Name, UtcTimestamp = utcTimestamp, Content = Fields() };
        }

        protected abstract JObject Fields();

        protected static string Value(optionalString o) { return o != null && o.hasValue ? o.value : null; }

        public void Dispose() { }
    }

    public class InstallUninstall : RecordBase
    {
        public InstallUninstall(string type, string evt, optionalString description)
        {
            this.type = type;
            this.evt = evt;
            this.description = Value(description);
        }

        public readonly string type, evt, description;

        protected override JObject Fields()
        {
            return new JObject { ["type"] = type, ["evt"] = evt, ["description"] = description };
        }
    }

    public class ExceptionRecord : RecordBase
    {
        public ExceptionRecord(string message, optionalString source, String_Vector stackTrace, optionalString data, optionalString sourceDetails)
        {
            this.message = message;
            this.source = Value(source);
            this.stackTrace = new List<string>(stackTrace);
            this.data = Value(data);
            this.sourceDetails = Value(sourceDetails);
        }

        public readonly string message, source, data, sourceDetails;
        public readonly List<string> stackTrace;

        protected override JObject Fields()
        {
            return new JObject
            {
                ["message"] = message, ["source"] = source, ["stackTrace"] = new JArray(stackTrace),
                ["data"] = data, ["sourceDetails"] = sourceDetails
            };
        }
    }
}
