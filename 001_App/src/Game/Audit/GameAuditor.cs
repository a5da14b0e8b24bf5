/*
 * In-memory audit log of game actions, grouped by game day. The static Record calls go through the
 * auditor that Deps provides and append to today's group. Each record stores the action name, a
 * snapshot of the owning visit, a copy of the data and the creation date. A day's group is created
 * the first time it is accessed, and the groups are enumerated newest day first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common.DI;

namespace App.Game.Audit
{
    public class GameAuditor : IEnumerable<GameAuditRecordGroup>
    {
        public GameAuditRecordGroup Today => RecordsOfDay(Deps.Universe.Get.Now);
        /// <summary>
        /// Yesterday is derived by Now.Add(0, 0, -1). Both properties create an empty group for
        /// their day if none exists yet.
        /// </summary>
        public GameAuditRecordGroup Yesterday => RecordsOfDay(Deps.Universe.Get.Now.Add(0, 0, -1));

        public static void Record(GameAuditRecord record)
        {
            // Today is resolved at call time, so the record lands in the group for the universe's
            // current date.
            Deps.Auditor.OnExistsApply(auditor => auditor.Today.Record(record));
        }

        public static void Record(string action, GamePersonaVisit owner = default,
            IDictionary<string, object> data = default)
        {
            Record(GameAuditRecord.Of(action, owner, data));
        }
        
        private readonly IDictionary<GameDate, GameAuditRecordGroup> days = new Dictionary<GameDate, GameAuditRecordGroup>();

        public GameAuditRecordGroup RecordsOfDay(GameDate date)
        {
            // Reading a day also stores a new empty group, so later enumeration includes days that
            // were only looked up.
            return days.TryGetValue(date, out var result) ? result : days[date] = new GameAuditRecordGroup();
        }

        public IEnumerator<GameAuditRecordGroup> GetEnumerator()
        {
            // Sorts by date in descending order on every call; the ordering relies on GameDate's
            // comparison.
            return days
                .OrderByDescending(pair => pair.Key)
                .Select(pair => pair.Value)
                .GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class GameAuditPersona
    {
        public readonly string Name;
        public readonly App.DataTypes.AlienRace Race;
        public readonly string Uid;
        public readonly uint Seed;

        /// <summary>
        /// Takes these values at construction time instead of keeping a reference to the visit
        /// itself.
        /// </summary>
        public GameAuditPersona(GamePersonaVisit visit)
        {
            Seed = visit.Result.Seed;
            Race = visit.Race;
            Name = visit.FullName;
            Uid = visit.Uid;
        }
    }

    public class GameAuditRecord
    {
        public string Action => action;
        public GameAuditPersona Owner => owner;
        public GameDate CreatedAt => createdAt;
        public IReadOnlyDictionary<string, object> Data => data;
        
        private string action;
        private GameAuditPersona owner;
        private GameDate createdAt;
        private IReadOnlyDictionary<string, object> data = new Dictionary<string, object>();

        public static GameAuditRecord Of(string action, GamePersonaVisit owner = default,
            IDictionary<string, object> data = default)
        {
            // When data is omitted, Data is null rather than the empty dictionary from the field
            // initializer. Given data is copied into a new dictionary, so later adds or removes on
            // the caller's dictionary do not reach the record.
            return new GameAuditRecord
            {
                action = action,
                owner = owner == default ? default : new GameAuditPersona(owner),
                data = data == default ? default : new Dictionary<string, object>(data),
                createdAt = Deps.Universe.Apply(instance => instance.Now)
            };
        }
    }

    public class GameAuditRecordGroup : IEnumerable<GameAuditRecord>
    {
        /// <summary>
        /// A linked list keeps records in insertion order with constant-time appends.
        /// </summary>
        private readonly LinkedList<GameAuditRecord> records = new();
        public int Count => records.Count;

        public IEnumerable<GameAuditRecord> AllByAction(string action)
        {
            // Lazy, case-insensitive ordinal match on the action name, evaluated again each time
            // the result is enumerated.
            return records.Where(record => string.Equals(action, record.Action, StringComparison.OrdinalIgnoreCase));
        }
        
        public void Record(GameAuditRecord record)
        {
            records.AddLast(record);
        }

        public void Record(string action, GamePersonaVisit owner = default,
            IDictionary<string, object> data = default)
        {
            Record(GameAuditRecord.Of(action, owner, data));
        }


        public IEnumerator<GameAuditRecord> GetEnumerator()
        {
            return records.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Clear()
        {
            records.Clear();
        }
    }
}
