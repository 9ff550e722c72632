namespace Shared
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Reads JSON into nested Dictionary&lt;object, object&gt; levels, as the path helpers
    /// (GetByPath/SetByPath) expect: an object becomes a dictionary, an array a dictionary keyed
    /// Array0, Array1, ... (ToTypeNameString turns those back into arrays) and a value its plain
    /// .NET value.
    /// </summary>
    public sealed class ObjectDictionaryConverter : JsonConverter
    {
        public override bool CanWrite
        {
            get { return false; }
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Dictionary<object, object>);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);
            return token.Type == JTokenType.Null ? null : ToValue(token);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        private static object ToValue(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var map = new Dictionary<object, object>();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        map[property.Name] = ToValue(property.Value);
                    }

                    return map;
                case JTokenType.Array:
                    // An empty array stays an empty list: as an empty map it would read back as an
                    // empty object.
                    if (!token.HasValues)
                    {
                        return new List<object>();
                    }
                    var items = new Dictionary<object, object>();
                    int index = 0;
                    foreach (JToken item in (JArray)token)
                    {
                        items["Array" + index++] = ToValue(item);
                    }

                    return items;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
