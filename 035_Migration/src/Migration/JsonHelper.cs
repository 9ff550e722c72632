/*
 * Thin static wrappers over Newtonsoft.Json's JsonConvert that turn an object into a JSON string
 * and a JSON string back into a typed value.
 */
using Shared;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace Migration
{
    [ExcludeFromCodeCoverage]
    public static class JsonHelper
    {
        public static string Stringify(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
