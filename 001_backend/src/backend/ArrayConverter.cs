/*
 * Json.NET converter that carries a T[] as a single string in bracket form, such as [1,2,3],
 * reading and writing that text in place of a JSON array.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace backend
{
    public class ArrayConverter<T> : JsonConverter
    {
        public ArrayConverter() : base()
        {

        }
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            string value = reader.Value.ToString();
            // Splitting on brackets and commas leaves empty pieces at both ends, which the loop
            // skips: [1,2,3] yields 1, 2, 3 and [] yields an empty array.
            string[] split = value.Split(new char[] { '[', ',', ']' });
            List<T> values = new List<T>(split.Length);
            for (int i = 0; i < split.Length; i++)
            {
                if (!string.IsNullOrEmpty(split[i]))
                {
                    // A piece that Convert.ChangeType cannot turn into T throws, and the whole
                    // read fails.
                    values.Add((T)Convert.ChangeType(split[i], typeof(T)));
                }
            }
            return values.ToArray();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            T[] items = value as T[];
            if (items == null)
            {
                writer.WriteNull();
                return;
            }
            string[] parts = new string[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                parts[i] = Convert.ToString(items[i]);
            }
            // Writes the same bracketed form ReadJson accepts, so a value round-trips unless an
            // element itself contains a comma or bracket.
            writer.WriteValue("[" + string.Join(",", parts) + "]");
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(T[]);
        }
    }
}
