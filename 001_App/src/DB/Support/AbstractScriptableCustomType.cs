/*
 * Converts a single ScriptableObject to and from its name as a JSON string. On read, the
 * subclass's FindScriptableObject turns the name back into the object.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace App.DB.Support {
    public abstract class AbstractScriptableCustomType<T> : AbstractCustomType<T> where T : ScriptableObject {
        protected abstract T FindScriptableObject(string value);

        public override void WriteJson(JsonWriter writer, T value, JsonSerializer serializer) {
            // This uses Unity's object truth test, so both null and destroyed objects are written
            // as JSON null.
            writer.WriteValue(value ? value.name : null);
        }

        public override T ReadJson(JsonReader reader, Type objectType, T existingValue, bool hasExistingValue, JsonSerializer serializer) {
            // A null token or an empty string reads as null. A whitespace-only string is still
            // passed to the lookup.
            if (reader.Value != null && !string.IsNullOrEmpty(reader.Value.ToString())) {
                return FindScriptableObject(reader.Value.ToString());
            }

            return default;
        }
    }
}
