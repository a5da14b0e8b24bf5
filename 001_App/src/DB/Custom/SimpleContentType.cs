using System;
using App.DB.Support;
using Newtonsoft.Json;
using UnityEngine;

namespace App.DB.Custom
{
    /// <summary>
    /// Converter for references to loaded content of one type: the object is stored as its name
    /// and read back from the content store by that name (null when it is not loaded).
    /// </summary>
    public class SimpleContentType : JsonConverter
    {
        private readonly Type type;

        public SimpleContentType(Type type)
        {
            this.type = type;
        }

        public override bool CanConvert(Type objectType) => objectType == type;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value is ScriptableObject content && content ? content.name : null);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var name = reader.Value?.ToString();
            if (string.IsNullOrEmpty(name)) return null;
            return Deps.ContentStore.Apply(store => store.Find(type, name), null);
        }
    }
}
