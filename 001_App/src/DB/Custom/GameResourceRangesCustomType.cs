/*
 * Converts GameResourceRanges to a JSON object keyed by resource name, where each value is one
 * integer when min equals max and a [min, max] array otherwise. Reading reverses this and resolves
 * each name through Universe.GetResource. It drops names that do not resolve, null values, and
 * value shapes other than integers or arrays. Input that is not a JSON object reads as an empty
 * collection.
 */
using App.BehaviourX;
using App.DataTypes.Story;
using App.DB.Support;
using Common.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace App.DB.Custom
{
    /// <summary>
    /// Using simplified JSON structure for Data custom:
    /// <code>
    /// Data: {
    ///   "resource-name": {value} OR [{min}, {max}]
    /// }
    /// </code>
    /// </summary>
    public class GameResourceRangesCustomType : AbstractCustomType<GameResourceRanges>
    {
        public override void WriteJson(JsonWriter writer, GameResourceRanges value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            // The finally closes the object even if writing an entry throws, and a null value is
            // written as {}.
            try
            {
                if (value != null)
                {
                    foreach (var range in value)
                    {
                        writer.WritePropertyName(range.Type.name, true);
                        // For example, a range of 3..3 is written as 3 and a range of 2..5 as [2,
                        // 5].
                        if (range.Value.min == range.Value.max)
                        {
                            writer.WriteValue(range.Value.min);
                        }
                        else
                        {
                            writer.WriteStartArray();
                            writer.WriteValue(range.Value.min);
                            writer.WriteValue(range.Value.max);
                            writer.WriteEndArray();
                        }
                    }
                }
            }
            finally
            {
                writer.WriteEndObject();
            }
        }

        public override GameResourceRanges ReadJson(JsonReader reader, Type objectType, GameResourceRanges existingValue, bool hasExistingValue,
            JsonSerializer serializer)
        {
            if (reader.TokenType != JsonToken.StartObject)
            {
                // ignore non-object data, such as scalars or arrays.
                return new GameResourceRanges();
            }

            var jsonObject = JObject.Load(reader);
            var ranges = new List<GameResourceRange>();

            foreach (var (resourceName, range) in jsonObject)
            {
                var resourceType = Universe.GetResource(resourceName);
                // A falsy lookup result means the name no longer maps to a resource, so the entry
                // is dropped.
                if (!resourceType || range == null)
                {
                    // ignore deprecated resources
                    continue;
                }

                if (range.Type == JTokenType.Integer)
                {
                    var rangeValue = range.ToObject<int>();
                    var rangeValues = new RangeValue {min = rangeValue, max = rangeValue};
                    ranges.Add(new GameResourceRange(resourceType, rangeValues));
                }
                else if (range.Type == JTokenType.Array)
                {
                    // Elements past the second are ignored, a single element becomes both min and
                    // max, and an empty array adds nothing. For example, [4, 9, 12] reads as 4..9
                    // and [7] as 7..7.
                    var rangeArray = range.ToObject<int[]>();
                    if (rangeArray != null)
                    {
                        if (rangeArray.Length >= 2)
                        {
                            var rangeValues = new RangeValue {min = rangeArray[0], max = rangeArray[1]};
                            ranges.Add(new GameResourceRange(resourceType, rangeValues));
                        }
                        else if (rangeArray.Length == 1)
                        {
                            var rangeValues = new RangeValue {min = rangeArray[0], max = rangeArray[0]};
                            ranges.Add(new GameResourceRange(resourceType, rangeValues));
                        }
                    }
                }
            }

            // Ranges keep the order of the properties in the JSON.
            return new GameResourceRanges(ranges);
        }
    }
}
