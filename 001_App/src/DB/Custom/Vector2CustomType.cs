/*
 * Writes a Vector2 as an [x, y] array and reads the same shape back. Any other token, or an array
 * without exactly two elements, reads as Vector2.zero.
 */
using App.DB.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace App.DB.Custom
{
    public class Vector2CustomType : AbstractCustomType<Vector2>
    {
        public override void WriteJson(JsonWriter writer, Vector2 value, JsonSerializer serializer)
        {
            writer.WriteStartArray();
            writer.WriteValue(value.x);
            writer.WriteValue(value.y);
            writer.WriteEndArray();
        }

        public override Vector2 ReadJson(JsonReader reader, Type objectType, Vector2 existingValue, bool hasExistingValue,
            JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.StartArray)
            {
                var parts = JArray.Load(reader);
                // For example, [1.5, 2] reads as (1.5, 2), while [1, 2, 3] or a lone number reads
                // as zero.
                if (parts.Count == 2)
                {
                    return new Vector2(parts[0].ToObject<float>(), parts[1].ToObject<float>());
                }
            }

            return Vector2.zero;
        }
    }
}
