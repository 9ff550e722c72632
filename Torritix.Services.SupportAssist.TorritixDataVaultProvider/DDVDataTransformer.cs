using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.TorritixDataVaultProvider
{
    /// <summary>
    /// Turns data vault alert records into alerts (event source "DDV").
    /// </summary>
    public interface IDDVDataTransformer
    {
        /// <summary>Alerts in the given alert record text (XML), for the given service tag.</summary>
        IEnumerable<Alert> GetAlerts(string alertDetails, string serviceTag);

        /// <summary>Alerts in the given alert file (XML); the service tag is the document's ServiceTag attribute.</summary>
        IEnumerable<Alert> GetAlerts(string alertFileName);
    }

    /// <summary>
    /// Reads alert records of the form &lt;Alert TrapId=".." EventId=".." Severity=".." Message=".." Commodity=".." TimeStamp=".."/&gt;
    /// (attributes or child elements; one record or several under any root).
    /// </summary>
    public class DDVDataTransformer : IDDVDataTransformer
    {
        private const string EventSource = "DDV";

        public IEnumerable<Alert> GetAlerts(string alertDetails, string serviceTag)
        {
            if (string.IsNullOrWhiteSpace(alertDetails))
            {
                return Enumerable.Empty<Alert>();
            }
            return ToAlerts(XElement.Parse(alertDetails), serviceTag);
        }

        public IEnumerable<Alert> GetAlerts(string alertFileName)
        {
            if (string.IsNullOrEmpty(alertFileName) || !File.Exists(alertFileName))
            {
                return Enumerable.Empty<Alert>();
            }
            XElement root = XElement.Load(alertFileName);
            return ToAlerts(root, Value(root, "ServiceTag"));
        }

        private static List<Alert> ToAlerts(XElement root, string serviceTag)
        {
            IEnumerable<XElement> records = root.Name.LocalName == "Alert" ? new[] { root } : root.Descendants().Where(e => e.Name.LocalName == "Alert");
            return records.Select(record =>
            {
                ESeverity severity;
                DateTime timeStamp;
                return new Alert(serviceTag)
                {
                    EventSource = EventSource,
                    TrapId = Value(record, "TrapId"),
                    EventId = Value(record, "EventId"),
                    Message = Value(record, "Message"),
                    Commodity = Value(record, "Commodity"),
                    Severity = Enum.TryParse(Value(record, "Severity"), true, out severity) ? severity : ESeverity.Informational,
                    TimeStamp = DateTime.TryParse(Value(record, "TimeStamp"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out timeStamp) ? timeStamp : DateTime.Now
                };
            }).ToList();
        }

        private static string Value(XElement element, string name)
        {
            return (string)element.Attribute(name) ?? (string)element.Elements().FirstOrDefault(e => e.Name.LocalName == name);
        }
    }
}
