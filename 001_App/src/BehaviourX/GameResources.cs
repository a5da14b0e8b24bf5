using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.DataTypes.Story;
using App.DB.Custom;
using Common.UX;
using Newtonsoft.Json;
using UnityEngine;

namespace App.BehaviourX
{
    /// <summary>
    /// 資源集合: at most one GameResource per type, kept in insertion order. The set is the
    /// context of its own entries: AutoFix clamps them on change, and GetMax gives their max.
    /// A new set has AutoFix off, so sums and effects keep negative values.
    /// </summary>
    [System.Serializable]
    [JsonConverter(typeof(GameResourcesCustomType))]
    public class GameResources : IEnumerable<GameResource>, IToRichText
    {
        [SerializeField] List<GameResource> resources = new List<GameResource>();

        readonly object mutex = new object();
        bool readOnly;

        public bool AutoFix { get; set; }

        /// <summary>
        /// Passed on to every entry, present and future, so a read-only set throws on change.
        /// </summary>
        public bool ReadOnly
        {
            get => readOnly;
            set
            {
                lock (mutex)
                {
                    readOnly = value;
                    foreach (var resource in resources) resource.ReadOnly = value;
                }
            }
        }

        /// <summary>
        /// Raised with the entry's type whenever one of the entries changes.
        /// </summary>
        public OnGameResourcesChange OnChange { get; set; }

        public int Count
        {
            get
            {
                lock (mutex) return resources.Count;
            }
        }

        public GameResource this[int index]
        {
            get
            {
                lock (mutex) return resources[index];
            }
        }

        public GameResources()
        {
        }

        /// <summary>
        /// Copies types and values only; AutoFix, ReadOnly and OnChange keep their defaults.
        /// </summary>
        public GameResources(GameResources origin)
        {
            if (origin == null) return;
            foreach (var resource in origin) Attach(new GameResource(resource));
        }

        public static GameResources Of(StoryResource type, int value)
        {
            var result = new GameResources();
            if (type != null) result.GetOrCreate(type).Set(value, result);
            return result;
        }

        public static GameResources Of(string typeName, int value) => Of(StoryResource.ByName(typeName), value);

        #region Lookup

        public bool TryGet(StoryResource type, out GameResource resource)
        {
            resource = Find(type);
            return resource != null;
        }

        public bool TryGet(GameResource other, out GameResource resource) => TryGet(other?.Type, out resource);

        /// <summary>
        /// The entry of that type, or null when the set has none.
        /// </summary>
        public GameResource Get(StoryResource type) => Find(type);

        public GameResource GetOrCreate(StoryResource type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            lock (mutex)
            {
                var resource = Find(type);
                if (resource != null) return resource;
                CheckWritable("create " + type);
                return Attach(new GameResource(type));
            }
        }

        public GameResource GetOrCreate(GameResource other) => GetOrCreate(other.Type);

        public GameResource GetFirst()
        {
            lock (mutex) return resources.Count > 0 ? resources[0] : null;
        }

        public List<StoryResource> GetTypes()
        {
            lock (mutex) return resources.Select(it => it.Type).ToList();
        }

        /// <summary>
        /// Entries whose type is not hidden in the views, in view order.
        /// </summary>
        public List<GameResource> GetAllPublic()
        {
            return this.Where(it => !it.Type.ViewHidden).OrderBy(it => it.Type.ViewSortingOrder).ToList();
        }

        public bool Has(StoryResource type) => Find(type) != null;

        public bool Has(StoryResource type, int amount) => Find(type) is { } resource && resource.Value >= amount;

        /// <summary>
        /// Holds at least factor times the amount of other; 0.5 means half of it.
        /// </summary>
        public bool Has(GameResource other, float factor) =>
            other != null && Find(other.Type) is { } resource && resource.Value >= other.Value * factor;

        /// <summary>
        /// Holds factor times every positive amount of others; a missing type fails.
        /// </summary>
        public bool Has(GameResources others, float factor = 1f)
        {
            return others == null || others.All(other => other.Value <= 0 || Has(other, factor));
        }

        public bool IsNotEmpty() => this.Any(it => it.Value != 0);

        public bool IsEmpty() => !IsNotEmpty();

        #endregion

        #region Limits and needs

        /// <summary>
        /// The type's Max, unless the type takes its max from another resource held here.
        /// </summary>
        public int GetMax(StoryResource type)
        {
            if (type == null) return 0;
            if (type.MaxByResource != null && Find(type.MaxByResource) is { } maxResource)
            {
                return maxResource.Value;
            }

            return type.Max;
        }

        /// <summary>
        /// How full the entry of that type is, from 0 at its min to 1 at its max; 0 when absent.
        /// </summary>
        public float GetValueFactor(StoryResource type)
        {
            if (!TryGet(type, out var resource)) return 0f;
            int min = type.MinInfinity ? 0 : type.Min;
            int range = GetMax(type) - min;
            return range > 0 ? Mathf.Clamp01((resource.Value - min) / (float) range) : 0f;
        }

        public float GetValueFactor(GameResource resource) => GetValueFactor(resource.Type);

        /// <summary>
        /// What is missing up to the need level of a required type, or up to the max of others.
        /// </summary>
        public int GetNotEnoughValue(StoryResource type)
        {
            int value = Find(type)?.Value ?? 0;
            int need = type.Required ? type.NeedRequired : GetMax(type);
            return Math.Max(0, need - value);
        }

        public int GetNotEnoughValue(GameResource resource) => GetNotEnoughValue(resource.Type);

        /// <summary>
        /// The part of costs that this set cannot pay.
        /// </summary>
        public GameResources NotEnough(GameResources costs)
        {
            var result = new GameResources();
            if (costs == null) return result;
            foreach (var cost in costs)
            {
                int missing = cost.Value - (Find(cost.Type)?.Value ?? 0);
                if (cost.Value > 0 && missing > 0) result.Inc(cost.Type, missing);
            }

            return result;
        }

        /// <summary>
        /// Required types below their need level, the most important first.
        /// </summary>
        public List<StoryResource> FindRequiredNeedResourceTypes()
        {
            return this.Where(it => it.Type.Required && it.Value < it.Type.NeedRequired)
                .OrderByDescending(it => it.Type.NeedPriorityWeight)
                .Select(it => it.Type)
                .ToList();
        }

        public StoryResource FindRequiredNeedResourceType() => FindRequiredNeedResourceTypes().FirstOrDefault();

        public bool HasRequiredNeedResource() => FindRequiredNeedResourceType() != null;

        /// <summary>
        /// Whether profit would help a resource held here that is still needed: one below its
        /// need level, or an unnecessary one above its min.
        /// </summary>
        public bool HasAnyNeedResource(GameResources profit)
        {
            if (profit == null) return false;
            return profit.Any(change =>
            {
                if (!TryGet(change.Type, out var resource) || !resource.IsWillProfitChange(change, this)) return false;
                return resource.Type.Unnecessary
                    ? resource.Value > resource.Type.Min
                    : resource.Value < resource.Type.NeedRequired;
            });
        }

        #endregion

        #region Will change

        /// <summary>
        /// Calls onChange with each held type that changes would profit and the profit after
        /// clamping; onChange returns false to stop.
        /// </summary>
        public void DetectWillProfitChange(GameResources changes, Func<StoryResource, int, bool> onChange)
        {
            if (changes == null) return;
            foreach (var change in changes)
            {
                if (!TryGet(change.Type, out var resource) || !resource.IsWillProfitChange(change, this)) continue;
                if (!onChange(change.Type, resource.GetIncProfitChange(change.Value, this))) return;
            }
        }

        /// <summary>
        /// True when changes would profit some held type. With minRequires, each of its types
        /// must instead profit by at least its amount.
        /// </summary>
        public bool IsWillProfitChange(GameResources changes, GameResources minRequires = null)
        {
            if (changes == null) return false;
            if (minRequires == null || minRequires.Count == 0)
            {
                return changes.Any(change => TryGet(change.Type, out var resource) && resource.IsWillProfitChange(change, this));
            }

            return minRequires.All(require =>
                changes.TryGet(require.Type, out var change) &&
                TryGet(require.Type, out var resource) &&
                resource.IsWillProfitChange(change, this) &&
                resource.GetIncProfitChange(change.Value, this) >= require.Value);
        }

        public bool IsWillChange(GameResources changes)
        {
            return changes != null &&
                   changes.Any(change => TryGet(change.Type, out var resource) && resource.IsWillChange(change, this));
        }

        public bool IsWillAntiProfitChange(GameResources changes)
        {
            return changes != null &&
                   changes.Any(change => TryGet(change.Type, out var resource) && resource.IsWillAntiProfitChange(change, this));
        }

        #endregion

        #region Changes

        /// <summary>
        /// 數值增減 of one type, creating it when absent.
        /// </summary>
        /// <returns>the changed entry, or null for a null type</returns>
        public GameResource Inc(StoryResource type, int value, GameResourceChangeLogRequest log = default)
        {
            if (type == null) return null;
            var resource = GetOrCreate(type);
            resource.Inc(value, this, log);
            return resource;
        }

        /// <summary>
        /// Adds every value of others, creating missing types.
        /// </summary>
        /// <param name="others">null adds nothing</param>
        /// <param name="cache">true: the sum goes through this set's AutoFix and max; false: it is
        /// stored raw, as loaded saves, totals and temporary effects that are undone later need</param>
        /// <param name="log">異動記錄資料</param>
        /// <param name="useOnlyTypes">when given, only its types are added</param>
        public void Inc(GameResources others, bool cache = true, GameResourceChangeLogRequest log = default,
            GameResources useOnlyTypes = null)
        {
            if (others == null) return;
            foreach (var other in others.ToList())
            {
                if (useOnlyTypes != null && !useOnlyTypes.Has(other.Type)) continue;
                GetOrCreate(other.Type).Inc(other.Value, cache ? this : null, log);
            }
        }

        /// <summary>
        /// Adds one random amount from each range.
        /// </summary>
        public void Inc(GameResourceRanges ranges)
        {
            if (ranges == null) return;
            foreach (var range in ranges) Inc(range.Type, range.Value.GetRandom());
        }

        public void Dec(GameResources others, GameResourceChangeLogRequest log = default)
        {
            if (others == null) return;
            foreach (var other in others.ToList()) GetOrCreate(other.Type).Dec(other.Value, this, log);
        }

        /// <summary>
        /// Multiplies every value, rounded to the nearest integer.
        /// </summary>
        public void Mul(float factor)
        {
            foreach (var resource in this) resource.Set(Mathf.RoundToInt(resource.Value * factor), this);
        }

        public void Mul(int factor)
        {
            foreach (var resource in this) resource.Set(resource.Value * factor, this);
        }

        /// <summary>
        /// Raises every amount to the power, keeping its sign: 4500 to 1.1 gives 10434.
        /// </summary>
        public void Pow(float power)
        {
            foreach (var resource in this)
            {
                resource.Set(Mathf.RoundToInt(Mathf.Sign(resource.Value) * Mathf.Pow(Mathf.Abs(resource.Value), power)), this);
            }
        }

        public GameResources Muled(float factor)
        {
            var result = new GameResources(this);
            result.Mul(factor);
            return result;
        }

        /// <summary>
        /// Raises each held type by its summed factor: 0.3 turns 10 into 13.
        /// </summary>
        public void ApplyEffectFactors(IDictionary<StoryResource, float> factors, GameResourceChangeLogRequest log = default)
        {
            if (factors == null) return;
            foreach (var (type, factor) in factors)
            {
                if (TryGet(type, out var resource)) resource.Inc(Mathf.RoundToInt(resource.Value * factor), this, log);
            }
        }

        /// <summary>
        /// 取得相反數值資源 in place; with AutoFix on the negated values are clamped.
        /// </summary>
        public void Invert()
        {
            foreach (var resource in this) resource.Set(-resource.Value, this);
        }

        public GameResources Inverted()
        {
            var result = new GameResources();
            foreach (var resource in this) result.Attach(resource.Invert());
            return result;
        }

        /// <summary>
        /// A new set holding the raw sum of both.
        /// </summary>
        public GameResources Plus(GameResources others)
        {
            var result = new GameResources(this);
            result.Inc(others, false);
            return result;
        }

        /// <summary>
        /// 修正 every value into its Min..Max range.
        /// </summary>
        public void Fix()
        {
            foreach (var resource in this) resource.Fix(this);
        }

        public bool Remove(StoryResource type)
        {
            lock (mutex)
            {
                CheckWritable("remove " + type);
                var resource = Find(type);
                return resource != null && resources.Remove(resource);
            }
        }

        public void Clear()
        {
            lock (mutex)
            {
                CheckWritable("clear");
                resources.Clear();
            }
        }

        /// <summary>
        /// Drops every type that types does not hold.
        /// </summary>
        public void SetOnlyTypes(GameResources types)
        {
            if (types != null) SetOnlyTypes(types.GetTypes());
        }

        public void SetOnlyTypes(IEnumerable<StoryResource> types)
        {
            if (types == null) return;
            var keep = new HashSet<StoryResource>(types);
            foreach (var type in GetTypes())
            {
                if (!keep.Contains(type)) Remove(type);
            }
        }

        #endregion

        #region Copies and iteration

        /// <summary>
        /// A new set with copies of the entries that match.
        /// </summary>
        public GameResources Filtered(Func<GameResource, bool> predicate)
        {
            var result = new GameResources();
            foreach (var resource in this)
            {
                if (predicate(resource)) result.Attach(new GameResource(resource));
            }

            return result;
        }

        /// <summary>
        /// A new set of what mapper makes of each entry; results of one type are summed.
        /// </summary>
        public GameResources Mapped(Func<GameResource, GameResource> mapper)
        {
            var result = new GameResources();
            foreach (var resource in this)
            {
                var mapped = mapper(resource);
                if (mapped != null) result.Inc(mapped.Type, mapped.Value);
            }

            return result;
        }

        public GameResources WithOnlyTypes(GameResources types) => Filtered(it => types == null || types.Has(it.Type));

        /// <summary>
        /// Runs action on each entry until it returns false.
        /// </summary>
        public void Each(Func<GameResource, bool> action)
        {
            foreach (var resource in this)
            {
                if (!action(resource)) return;
            }
        }

        /// <summary>
        /// Walks by index, so entries added or changed meanwhile do not break the loop.
        /// </summary>
        public IEnumerator<GameResource> GetEnumerator()
        {
            for (var i = 0;; i++)
            {
                GameResource resource;
                lock (mutex)
                {
                    if (i >= resources.Count) yield break;
                    resource = resources[i];
                }

                yield return resource;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        #endregion

        #region View

        /// <param name="separator">between links</param>
        /// <param name="sign">shows '+' on positive values</param>
        /// <param name="emptyString">text for an empty set</param>
        /// <param name="inline">false puts each link on its own line</param>
        /// <param name="insertBreaking">true puts each link on its own line, as inline false</param>
        public string Links(string separator = "  ", bool sign = false, string emptyString = "", bool inline = true,
            bool insertBreaking = false)
        {
            return RichTexts.Links(this, inline && !insertBreaking ? separator : "\n", sign, emptyString);
        }

        public string ToRichText() => Links();

        public string ToString(bool sign = false, string emptyText = "")
        {
            var text = string.Join(", ", this.Select(it => sign ? it.ToStringWithSign() : it.ToString()));
            return text == "" ? emptyText : text;
        }

        public override string ToString() => ToString(false, "");

        #endregion

        GameResource Find(StoryResource type)
        {
            if (type == null) return null;
            lock (mutex)
            {
                foreach (var resource in resources)
                {
                    if (resource.Type == type) return resource;
                }
            }

            return null;
        }

        GameResource Attach(GameResource resource)
        {
            lock (mutex)
            {
                resource.ReadOnly = readOnly;
                resource.OnChange = (newValue, oldValue) => OnChange?.Invoke(resource.Type, newValue, oldValue);
                resources.Add(resource);
            }

            return resource;
        }

        void CheckWritable(string operation)
        {
            if (readOnly)
            {
                throw new InvalidOperationException($"Cannot {operation} in resources({this}), they're read only");
            }
        }
    }
}
