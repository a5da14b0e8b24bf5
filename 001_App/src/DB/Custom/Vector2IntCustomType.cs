/*
 * Writes a Vector2Int as an [x, y] array of integers and reads the same shape back. Anything else,
 * including arrays of another length, reads as Vector2Int.zero.
 */
using App.DB.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace App.DB.Custom
{
    public class Vector2IntCustomType : AbstractCustomType<Vector2Int>
    {
        public override void WriteJson(JsonWriter writer, Vector2Int value, JsonSerializer serializer)
        {
            writer.WriteStartArray();
            writer.WriteValue(value.x);
            writer.WriteValue(value.y);
            writer.WriteEndArray();
        }

        public override Vector2Int ReadJson(JsonReader reader, Type objectType, Vector2Int existingValue, bool hasExistingValue,
            JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.StartArray)
            {
                var parts = JArray.Load(reader);
                // Only two-element arrays are accepted: [3, -1] reads as (3, -1), while [3] or [3,
                // -1, 0] reads as zero.
                if (parts.Count == 2)
                {
                    return new Vector2Int(parts[0].ToObject<int>(), parts[1].ToObject<int>());
                }
            }

            return Vector2Int.zero;
        }
    }
}
