/*
 * Converts GameResources to a JSON object mapping each resource name to its integer amount, plus
 * "__AutoFix" and "__ReadOnly" entries written only when those flags are true. Reading fills the
 * supplied existing instance when there is one, otherwise a new one. It sets each resolvable
 * resource through GetOrCreate and Set, then assigns both flags from the JSON, or false when a
 * flag is absent.
 */
using App.BehaviourX;
using App.DataTypes.Story;
using App.DB.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace App.DB.Custom
{
    /// <summary>
    /// Using simplified JSON structure for Data custom:
    /// <code>
    /// Data: {
    ///   "resource-name": {value}
    /// }
    /// </code>
    /// </summary>
    public class GameResourcesCustomType : AbstractCustomType<GameResources>
    {
        public override void WriteJson(JsonWriter writer, GameResources value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            // The finally keeps the object balanced if writing fails, and a null value is written
            // as {}.
            try
            {
                if (value != null)
                {
                    foreach (var resource in value)
                    {
                        writer.WritePropertyName(resource.Type.name, true);
                        writer.WriteValue(resource.Value);
                    }

                    // Flags are omitted when false, and the reader maps a missing flag back to
                    // false, so both states survive a round trip.
                    if (value.AutoFix)
                    {
                        writer.WritePropertyName("__AutoFix");
                        writer.WriteValue(value.AutoFix);
                    }

                    if (value.ReadOnly)
                    {
                        writer.WritePropertyName("__ReadOnly");
                        writer.WriteValue(value.ReadOnly);
                    }
                }
            }
            finally
            {
                writer.WriteEndObject();
            }
        }

        public override GameResources ReadJson(JsonReader reader, Type objectType, GameResources existingValue, bool hasExistingValue,
            JsonSerializer serializer)
        {
            // Resources already in an existing instance but absent from the JSON are not touched
            // by the loop below.
            var gameResources = existingValue ?? new GameResources();
            if (reader.TokenType == JsonToken.StartObject)
            {
                var jsonObject = JObject.Load(reader);
                foreach (var (resourceName, resourceValue) in jsonObject)
                {
                    // The flag keys are not filtered out before this lookup, so they are skipped
                    // only if it does not resolve them.
                    var resourceType = Universe.GetResource(resourceName);
                    if (!resourceType || resourceValue == null)
                    {
                        // ignore deprecated resources
                        continue;
                    }

                    gameResources.GetOrCreate(resourceType)
                        .Set(
                            resourceValue.ToObject<int>(),
                            gameResources,
                            default
                        );
                }

                if (jsonObject.TryGetValue("__AutoFix", out var autoFix))
                {
                    gameResources.AutoFix = autoFix.ToObject<bool>();
                }
                else
                {
                    gameResources.AutoFix = false;
                }

                if (jsonObject.TryGetValue("__ReadOnly", out var readOnly))
                {
                    gameResources.ReadOnly = readOnly.ToObject<bool>();
                }
                else
                {
                    gameResources.ReadOnly = false;
                }
            }

            // For a non-object token the instance comes back without changes to its resources or
            // flags.
            return gameResources;
        }
    }
}
