using System.Xml.Linq;

namespace Torritix.Services.SupportAssist.DiagnosticDataProvider
{
    /// <summary>
    /// Reads the result files of a diagnostic scan (the scan results and the system information).
    /// </summary>
    public interface IDiagnosticDataReader
    {
        XDocument Read(string fileName);
    }

    public class DiagnosticDataReader : IDiagnosticDataReader
    {
        public XDocument Read(string fileName)
        {
            return XDocument.Load(fileName);
        }
    }
}
