using System.Linq;
using Torritix.Services.SupportAssist.Repository;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;


namespace Torritix.Services.SupportAssist.Repository
{
    /// <summary>
    /// API interface to read configuration file
    /// </summary>
    public interface IStateManagementXMLReaderWriter
    {
        /// <summary>
        /// Reads the configuration from local file
        /// </summary>
        /// <returns>configuration
        /// </returns>
        StateManagement Read();
    }
}
