/*
 * Optional target for resource change entries: Add forwards the resource, amount, Name and Source
 * to Log only when Log is set, so a default instance records nothing.
 */
using App.DataTypes.Story;

namespace App.BehaviourX
{
    public readonly struct GameResourceChangeLogRequest
    {
        public readonly GameResourcesChangeLog Log;
        public readonly string Name;
        public readonly string Source;

        public bool Enabled => Log != null;

        public GameResourceChangeLogRequest(GameResourcesChangeLog log, string name, string source)
        {
            Log = log;
            Name = name;
            Source = source;
        }

        public GameResourceChangeLogRequest(GameResourcesChangeLog log, string name) : this(log, name, null)
        {
        }

        public GameResourceChangeLogRequest(GameResourcesChangeLog log) : this(log, null)
        {
        }

        /// <summary>
        /// Entries added here are tagged with this request's Name and Source, which may be null.
        /// </summary>
        public void Add(StoryResource resource, int value)
        {
            Log?.Add(resource, value, Name, Source);
        }
    }
}
