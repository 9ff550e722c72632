/*
 * Checks a JSON string against a schema read from WorkFlowObjectSchema.txt, looked up relative to
 * the working directory, and returns false when that file is absent. The schema text is cached in
 * a static field that all instances share, but it is parsed again on each call. Malformed input
 * data throws from JObject.Parse rather than returning false.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using System.IO;

namespace Torritix.Services.SupportAssist.WorkflowEngine.Model
{
    public class JsonSchemaValidator : ISchemaValidator
    {
        private static string _schemaText = string.Empty;

        private string _schemaFileName = "WorkFlowObjectSchema.txt";

        #region Public Methods

        public bool IsValidData(string data)
        {
            if (!File.Exists(_schemaFileName))
            {
                return false;
            }
            if (string.IsNullOrEmpty(_schemaText))
            {
                _schemaText = File.ReadAllText(_schemaFileName);
            }

            var jSchema = JsonSchema.Parse(_schemaText);
            var jObject = JObject.Parse(data);
            return jObject.IsValid(jSchema);
        }

        #endregion
    }
}
