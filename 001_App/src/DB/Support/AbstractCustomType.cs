/*
 * Base Json.NET converter whose Universe property resolves Deps.StoryUniverse on each access.
 */
using App.DataTypes.Story;
using Common.DI;
using Newtonsoft.Json;

namespace App.DB.Support {
    public abstract class AbstractCustomType<T> : JsonConverter<T> {
        public StoryUniverse Universe => Deps.StoryUniverse.Get;
    }
}
