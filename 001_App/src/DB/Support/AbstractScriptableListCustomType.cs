/*
 * Converts lists of ScriptableObjects to and from JSON arrays of their names. Writing stores each
 * object's name. Reading resolves each name through the subclass's FindScriptableObject.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace App.DB.Support {
    public abstract class AbstractScriptableListCustomType<T> : AbstractCustomType<List<T>> where T : ScriptableObject {
        protected abstract T FindScriptableObject(string value);

        public override void WriteJson(JsonWriter writer, List<T> value, JsonSerializer serializer) {
            writer.WriteStartArray();
            // A null list is written as "[]" and null elements are skipped, so the output can hold
            // fewer entries than the list. Positions of removed nulls are lost.
            if (value != null) {
                foreach (var scriptableObject in value) {
                    if (scriptableObject != null) {
                        writer.WriteValue(scriptableObject.name);
                    }
                }
            }
            writer.WriteEndArray();
        }

        public override List<T> ReadJson(JsonReader reader, Type objectType, List<T> existingValue, bool hasExistingValue, JsonSerializer serializer) {
            var result = new List<T>();

            // Any non-array token, such as a JSON null, yields a new empty list rather than null.
            // The existing list is never reused. Blank or whitespace-only names are skipped, and
            // lookup results are added unchecked.
            if (reader.TokenType == JsonToken.StartArray) {
                foreach (JToken t in JArray.Load(reader)) {
                    var value = t.Value<string>();
                    if (!string.IsNullOrWhiteSpace(value)) {
                        result.Add(FindScriptableObject(value));
                    }
                }
            }

            return result;
        }
    }
}
