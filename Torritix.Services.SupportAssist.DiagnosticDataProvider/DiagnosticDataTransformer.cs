using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.DiagnosticDataProvider
{
    /// <summary>
    /// Turns a diagnostic scan's result file into alerts. The result file is
    /// <c>&lt;DiagnosticResults ScanType="Scheduled|Manual"&gt;</c> holding one
    /// <c>&lt;Test EventSource=".." EventId=".." TrapId=".." Result="Pass|Fail" Severity=".." Message=".."/&gt;</c>
    /// per test; the system information file is <c>&lt;SystemInfo ServiceTag=".."/&gt;</c>.
    /// </summary>
    public interface IDiagnosticDataTransformer
    {
        IEnumerable<Alert> GetAlerts(string diagFileName, string sysInfoFileName);

        bool IsScheduledScan(string diagsFile);
    }

    public class DiagnosticDataTransformer : IDiagnosticDataTransformer
    {
        private readonly IDiagnosticDataReader _reader;

        public DiagnosticDataTransformer(IDiagnosticDataReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// One alert per failed test, for the machine named in the system information file.
        /// </summary>
        public IEnumerable<Alert> GetAlerts(string diagFileName, string sysInfoFileName)
        {
            XDocument results = _reader.Read(diagFileName);
            string serviceTag = (string)_reader.Read(sysInfoFileName).Root.Attribute("ServiceTag");
            bool scheduled = IsScheduled(results);
            return results.Root.Elements("Test")
                .Where(test => string.Equals((string)test.Attribute("Result"), "Fail", StringComparison.OrdinalIgnoreCase))
                .Select(test => new Alert(serviceTag)
                {
                    EventSource = (string)test.Attribute("EventSource"),
                    EventId = (string)test.Attribute("EventId"),
                    TrapId = (string)test.Attribute("TrapId"),
                    Message = (string)test.Attribute("Message"),
                    Severity = Enum.TryParse((string)test.Attribute("Severity"), true, out ESeverity severity) ? severity : ESeverity.Error,
                    IsScheduledOrMonitoredAlert = scheduled,
                    TimeStamp = DateTime.UtcNow
                })
                .ToList();
        }

        public bool IsScheduledScan(string diagsFile)
        {
            return IsScheduled(_reader.Read(diagsFile));
        }

        private static bool IsScheduled(XDocument results)
        {
            return string.Equals((string)results.Root.Attribute("ScanType"), "Scheduled", StringComparison.OrdinalIgnoreCase);
        }
    }
}
