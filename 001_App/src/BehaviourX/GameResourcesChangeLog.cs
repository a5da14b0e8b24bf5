using System.Collections.Generic;
using System.Linq;
using App.DataTypes.Story;
using App.Game;
using Newtonsoft.Json;

namespace App.BehaviourX
{
    /// <summary>
    /// 異動記錄: dated, named changes per resource, saved with the visit. While linked to a set of
    /// resources, a value log added here is applied to that set, and the changes it really makes
    /// are what gets recorded.
    /// </summary>
    [System.Serializable]
    public class GameResourcesChangeLog
    {
        [System.Serializable]
        public class Entry
        {
            public StoryResource Resource;
            public int Value;
            public string Name;
            public string Source;
            public GameDate Date;
        }

        [JsonProperty] List<Entry> entries = new List<Entry>();

        [JsonIgnore] GameResources linked;

        readonly object mutex = new object();

        public void Link(GameResources resources) => linked = resources;

        public void Unlink() => linked = null;

        public void Add(StoryResource resource, int value, string name, string source)
        {
            lock (mutex)
            {
                entries.Add(new Entry
                {
                    Resource = resource, Value = value, Name = name, Source = source, Date = GameDate.Now
                });
            }
        }

        /// <summary>
        /// Applies each change to the linked resources, logged under its name; without a link the
        /// changes are only recorded.
        /// </summary>
        public void Add(StoryResource resource, GameValueChangeLog changes)
        {
            if (resource == null || changes == null) return;
            var target = linked;
            foreach (var change in changes.Entries.ToList())
            {
                if (target != null)
                {
                    target.Inc(resource, change.Value, new GameResourceChangeLogRequest(this, change.Name));
                }
                else
                {
                    Add(resource, change.Value, change.Name, null);
                }
            }
        }

        public void AddRange(GameResourcesChangeLog other)
        {
            if (other == null || other == this) return;
            List<Entry> copy;
            lock (other.mutex) copy = other.entries.ToList();
            lock (mutex) entries.AddRange(copy);
        }

        public void Clear()
        {
            lock (mutex) entries.Clear();
        }

        public bool HasChanges(StoryResource resource)
        {
            lock (mutex) return entries.Any(it => it.Resource == resource);
        }

        /// <summary>
        /// The changes of one resource, oldest first.
        /// </summary>
        public GameValueChangeLog GetChanges(StoryResource resource)
        {
            var result = new GameValueChangeLog();
            lock (mutex)
            {
                foreach (var entry in entries.Where(it => it.Resource == resource)) result.Add(entry.Value, entry.Name);
            }

            return result;
        }

        /// <summary>
        /// Keeps today's and yesterday's entries only; nothing is dropped while no game date exists.
        /// </summary>
        public void RemoveOlderBeforeYesterday()
        {
            var now = GameDate.Now;
            if (now.IsEmpty()) return;
            var yesterday = now.Add(day: -1);
            var from = new GameDate(yesterday.Day, yesterday.Month, yesterday.Year);
            lock (mutex) entries.RemoveAll(it => it.Date.IsBefore(from));
        }
    }
}
