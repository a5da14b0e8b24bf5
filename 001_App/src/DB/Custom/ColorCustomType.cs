using App.DB.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace App.DB.Custom
{
    public class ColorCustomType : AbstractCustomType<Color>
    {
        public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer)
        {
            // Written as an html colour, "#RRGGBBAA".
            writer.WriteValue("#" + ColorUtility.ToHtmlStringRGBA(value));
        }

        /// <summary>
        /// Reads an html colour (#RGB, #RRGGBB or #RRGGBBAA) or an [r, g, b(, a)] array of 0..1
        /// values; anything else reads as white.
        /// </summary>
        public override Color ReadJson(JsonReader reader, Type objectType, Color existingValue, bool hasExistingValue,
            JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.String && ColorUtility.TryParseHtmlString((string) reader.Value, out var color))
            {
                return color;
            }

            if (reader.TokenType == JsonToken.StartArray)
            {
                var parts = JArray.Load(reader);
                if (parts.Count == 3 || parts.Count == 4)
                {
                    return new Color(parts[0].ToObject<float>(), parts[1].ToObject<float>(), parts[2].ToObject<float>(),
                        parts.Count == 4 ? parts[3].ToObject<float>() : 1f);
                }
            }

            return Color.white;
        }
    }
}
