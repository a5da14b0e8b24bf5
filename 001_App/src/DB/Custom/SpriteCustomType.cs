/*
 * Writes a Sprite as its name, or null when there is none, and reads it back by passing the stored
 * name to IconPacks.Get. A null or empty value reads as no sprite.
 */
using App.DB.Support;
using Common.GFX;
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace App.DB.Custom
{
    public class SpriteCustomType : JsonConverter<Sprite>
    {
        public override void WriteJson(JsonWriter writer, Sprite value, JsonSerializer serializer)
        {
            writer.WriteValue(value == null ? (string) null : value.name);
        }

        public override Sprite ReadJson(JsonReader reader, Type objectType, Sprite existingValue, bool hasExistingValue,
            JsonSerializer serializer)
        {
            var spriteId = reader.Value?.ToString();
            return string.IsNullOrEmpty(spriteId) ? null : IconPacks.Get(spriteId, null);
        }
    }
}
