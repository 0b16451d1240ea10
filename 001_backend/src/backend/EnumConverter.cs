using System;
using Newtonsoft.Json;

namespace backend
{
    /// <summary>
    /// Reads an enum sent either by name or by number. A value that names no member reads as the
    /// default, so a newer server cannot break the parse.
    /// </summary>
    public class EnumConverter<T> : JsonConverter where T : struct
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            T result;
            if (reader.Value != null && Enum.TryParse(reader.Value.ToString(), true, out result) && Enum.IsDefined(typeof(T), result))
            {
                return result;
            }
            return default(T);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(T);
        }
    }
}
