/*
 * Converts GameDate values to and from JSON. Writing emits a "yyyy-MM-dd HH:mm" string, or null
 * for an empty date. Reading accepts that string, a five-integer array, or an object with Year,
 * Month, Day, Hour and Minute keys, and returns the default GameDate for any other shape.
 */
using App.DB.Support;
using App.Game;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace App.DB.Custom
{
    public class GameDateCustomType : AbstractCustomType<GameDate>
    {
        private const string Format = "yyyy-MM-dd HH:mm";

        public override void WriteJson(JsonWriter writer, GameDate value, JsonSerializer serializer)
        {
            // An empty date becomes JSON null, which matches no branch on reading and comes back
            // as the default GameDate.
            if (value.IsEmpty())
            {
                writer.WriteValue((string)null);
            }
            else
            {
                writer.WriteValue(value.ToString(Format));
            }
        }

        public override GameDate ReadJson(JsonReader reader, Type objectType, GameDate existingValue, bool hasExistingValue,
            JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.StartArray)
            {
                var parts = JArray.Load(reader);
                // The array goes to the same constructor as the object form below, so its order is
                // day, month, year, hour, minute. For example, [5, 3, 2200, 14, 30] is read that
                // way, and arrays of any other length fall through to the default.
                if (parts.Count == 5)
                {
                    return new GameDate(parts[0].ToObject<int>(), parts[1].ToObject<int>(), parts[2].ToObject<int>(),
                        parts[3].ToObject<int>(), parts[4].ToObject<int>());
                }
            }
            else if (reader.TokenType == JsonToken.String)
            {
                var value = reader.Value?.ToString();
                if (value != null)
                {
                    return new GameDate(value, Format);
                }
            }
            else if (reader.TokenType == JsonToken.StartObject)
            {
                // legacy format
                var jsonObject = JObject.Load(reader);
                // Objects without a Year key yield the default.
                if (jsonObject.ContainsKey("Year"))
                {
                    return new GameDate(
                        jsonObject["Day"].ToObject<int>(), jsonObject["Month"].ToObject<int>(), jsonObject["Year"].ToObject<int>(),
                        jsonObject["Hour"].ToObject<int>(), jsonObject["Minute"].ToObject<int>()
                    );
                }
            }

            return default;
        }
    }
}
