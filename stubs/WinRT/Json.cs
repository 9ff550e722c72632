// Stand-in for Windows.Data.Json (absent under Mono); parses with Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Windows.Data.Json
{
    public interface IJsonValue
    {
        string Stringify();
    }

    internal sealed class JsonValue : IJsonValue
    {
        private readonly JToken token;
        internal JsonValue(JToken token) { this.token = token; }
        public string Stringify() => token.ToString(Formatting.None);
        public override string ToString() => Stringify();
    }

    public sealed class JsonArray : IJsonValue, IEnumerable<IJsonValue>
    {
        private readonly JArray array;
        internal JsonArray(JArray array) { this.array = array; }
        public string Stringify() => array.ToString(Formatting.None);
        public override string ToString() => Stringify();
        public IEnumerator<IJsonValue> GetEnumerator()
        {
            foreach (var item in array) yield return new JsonValue(item);
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class JsonObject : IJsonValue
    {
        private readonly JObject obj;
        private JsonObject(JObject obj) { this.obj = obj; }

        /// <summary>Throws on text that is not a JSON object, as WinRT does.</summary>
        public static JsonObject Parse(string input)
        {
            try { return new JsonObject(JObject.Parse(input)); }
            catch (JsonException ex) { throw new ArgumentException("Invalid JSON string.", ex); }
        }

        private JToken Named(string name, JTokenType type)
        {
            if (!obj.TryGetValue(name, out JToken t)) throw new KeyNotFoundException(name);
            if (t.Type != type) throw new InvalidOperationException($"{name} is not a JSON {type}.");
            return t;
        }

        public string GetNamedString(string name) => (string)Named(name, JTokenType.String);
        public JsonArray GetNamedArray(string name) => new JsonArray((JArray)Named(name, JTokenType.Array));
        public string Stringify() => obj.ToString(Formatting.None);
        public override string ToString() => Stringify();
    }
}
