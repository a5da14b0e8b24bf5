/*
 * Writes a Vector3 as an [x, y, z] array and reads the same shape back. Anything else, including
 * arrays without exactly three elements, reads as Vector3.zero.
 */
using App.DB.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace App.DB.Custom
{
    public class Vector3CustomType : AbstractCustomType<Vector3>
    {
        public override void WriteJson(JsonWriter writer, Vector3 value, JsonSerializer serializer)
        {
            writer.WriteStartArray();
            writer.WriteValue(value.x);
            writer.WriteValue(value.y);
            writer.WriteValue(value.z);
            writer.WriteEndArray();
        }

        public override Vector3 ReadJson(JsonReader reader, Type objectType, Vector3 existingValue, bool hasExistingValue,
            JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.StartArray)
            {
                var parts = JArray.Load(reader);
                // For example, [0, 1.5, 2] reads as (0, 1.5, 2), while the two-element [0, 1.5]
                // reads as zero instead of leaving z at 0.
                if (parts.Count == 3)
                {
                    return new Vector3(parts[0].ToObject<float>(), parts[1].ToObject<float>(), parts[2].ToObject<float>());
                }
            }

            return Vector3.zero;
        }
    }
}
