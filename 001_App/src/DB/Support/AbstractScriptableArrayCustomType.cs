/*
 * Converts arrays of ScriptableObjects to and from JSON arrays of their names. Writing stores each
 * object's name. Reading hands each name to the subclass's FindScriptableObject, which returns the
 * matching object.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace App.DB.Support {
    public abstract class AbstractScriptableArrayCustomType<T> : AbstractCustomType<T[]> where T : ScriptableObject {
        protected abstract T FindScriptableObject(string value);

        public override void WriteJson(JsonWriter writer, T[] value, JsonSerializer serializer) {
            writer.WriteStartArray();
            // A null array is written as "[]" and null elements are dropped, so the JSON array can
            // be shorter than the source array. The dropped entries are not restored on read.
            if (value != null) {
                foreach (var scriptableObject in value) {
                    if (scriptableObject != null) {
                        writer.WriteValue(scriptableObject.name);
                    }
                }
            }
            writer.WriteEndArray();
        }

        public override T[] ReadJson(JsonReader reader, Type objectType, T[] existingValue, bool hasExistingValue, JsonSerializer serializer) {
            var result = new List<T>();

            // Any token other than an array start, such as a JSON null, reads as an empty array
            // rather than null. Blank or whitespace-only names are skipped. Whatever
            // FindScriptableObject returns is added without a null check.
            if (reader.TokenType == JsonToken.StartArray) {
                foreach (JToken t in JArray.Load(reader)) {
                    var value = t.Value<string>();
                    if (!string.IsNullOrWhiteSpace(value)) {
                        result.Add(FindScriptableObject(value));
                    }
                }
            }

            return result.ToArray();
        }
    }
}
