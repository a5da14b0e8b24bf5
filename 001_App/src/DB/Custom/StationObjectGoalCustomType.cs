/*
 * Writes an AbstractStationGoal as its Name and reads it back by passing the token's value, as a
 * string, to Goals.FindGoal. A token with no value, such as JSON null, reads as null.
 */
using App.DB.Support;
using App.Game.Visit.Goal;
using Newtonsoft.Json;
using System;

namespace App.DB.Custom
{
    public class StationObjectGoalCustomType : AbstractCustomType<AbstractStationGoal>
    {
        public override void WriteJson(JsonWriter writer, AbstractStationGoal value, JsonSerializer serializer)
        {
            writer.WriteValue(value.Name);
        }

        public override AbstractStationGoal ReadJson(JsonReader reader, Type objectType, AbstractStationGoal existingValue, bool hasExistingValue,
            JsonSerializer serializer)
        {
            if (reader.Value != null)
            {
                return Goals.FindGoal(reader.Value.ToString());
            }

            return null;
        }
    }
}
