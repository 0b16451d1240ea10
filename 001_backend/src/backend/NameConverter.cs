using System;
using Newtonsoft.Json;

namespace backend
{
    /// <summary>
    /// Display names travel URI-escaped (registration and linking escape them before sending), so
    /// they are unescaped when read and escaped when written.
    /// </summary>
    public class NameConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return reader.Value == null ? null : Uri.UnescapeDataString(reader.Value.ToString());
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value == null ? null : Uri.EscapeDataString(value.ToString()));
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }
    }
}
