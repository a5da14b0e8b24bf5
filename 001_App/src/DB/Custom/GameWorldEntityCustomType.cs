/*
 * Writes a GameWorldEntity as {"components": [{"type": ..., "data": ...}]}, keeping only
 * components whose runtime type carries SerializableAttribute and letting the serializer write
 * each component body. Reading resolves each stored type name by reflection. It accepts a type
 * only if it is concrete, serializable and assignable to the entity's component element type. It
 * then fills the matching component from GetOrCreateComponent in place with Populate.
 */
using App.DB.Support;
using App.Game.World;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace App.DB.Custom
{
    public class GameWorldEntityCustomType : AbstractCustomType<GameWorldEntity>
    {
        public override void WriteJson(JsonWriter writer, GameWorldEntity entity, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName("components");
            writer.WriteStartArray();

            foreach (var component in entity.Components)
            {
                // Components without SerializableAttribute are left out of the output, so they are
                // not restored on load.
                if (component.GetType().GetCustomAttributes(typeof(SerializableAttribute), inherit: true).Length == 0)
                {
                    continue;
                }

                writer.WriteStartObject();

                writer.WritePropertyName("type");
                // FullName carries no assembly name, which is why ResolveType also searches every
                // loaded assembly.
                writer.WriteValue(component.GetType().FullName);

                writer.WritePropertyName("data");
                serializer.Serialize(writer, component);

                writer.WriteEndObject();
            }

            writer.WriteEndArray();

            writer.WriteEndObject();
        }

        public override GameWorldEntity ReadJson(JsonReader reader, Type objectType, GameWorldEntity existingValue, bool hasExistingValue,
            JsonSerializer serializer)
        {
            var entity = existingValue ?? new GameWorldEntity(1ul);
            // Input that is not an object, or that lacks "components", returns the entity
            // unchanged, whether it was supplied or newly created.
            if (reader.TokenType != JsonToken.StartObject || !JObject.Load(reader).TryGetValue("components", out var components))
            {
                return entity;
            }

            foreach (var componentToken in components)
            {
                var type = ResolveType(componentToken["type"]?.ToObject<string>());
                var data = componentToken["data"];

                // Entries missing data or type, or naming a type that is not an accepted
                // component, are skipped.
                if (data == null || type == null || !IsComponentType(entity.Components, type))
                {
                    continue;
                }

                var component = entity.GetOrCreateComponent(type);
                serializer.Populate(data.CreateReader(), component);
            }

            return entity;
        }

        private static Type ResolveType(string name)
        {
            if (name == null)
            {
                return null;
            }

            // Type.GetType is tried first; when it finds nothing, each loaded assembly is asked in
            // turn and the first match wins.
            var type = Type.GetType(name);
            if (type != null)
            {
                return type;
            }

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(name);
                if (type != null)
                {
                    return type;
                }
            }

            return null;
        }

        /// <summary>
        /// Only the element type T of the passed collection matters; its contents are never read.
        /// </summary>
        private static bool IsComponentType<T>(IEnumerable<T> components, Type type) =>
            typeof(T).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface &&
            type.GetCustomAttributes(typeof(SerializableAttribute), inherit: true).Length > 0;
    }
}
