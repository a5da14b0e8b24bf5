/*
 * Models game resource amounts. GameResourceRange pairs a resource type with a range and rolls a
 * concrete GameResource from it. GameResource holds an integer of a StoryResource type and clamps
 * it to the type's Min and to a Max that a GameResources context may supply. It reports actual
 * changes through OnChange and an optional change-log request. Inc, Dec, Set and Reset throw when
 * ReadOnly; Inc and Set clamp only under AutoFix, while Reset always clamps. Query methods preview
 * clamped changes or test whether a change can take effect, and the profit variants reverse the
 * sign for types marked Unnecessary.
 */
using App.DataTypes.Story;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.BehaviourX
{
    #region ResourceAndAmount

    /// <summary>
    /// Serializable pair of a resource type and a value range; the parameterless constructor leaves
    /// both unset for the serializer.
    /// </summary>
    [System.Serializable]
    public class GameResourceRange
    {
        [SerializeField] StoryResource type;

        [SerializeField] RangeValue value;

        public StoryResource Type => type;
        public RangeValue Value => value;

        public GameResourceRange()
        {
        }

        public GameResourceRange(StoryResource type, RangeValue value)
        {
            this.type = type;
            this.value = value;
        }

        /// <summary>
        /// The amount comes from RangeValue.GetRandom, and the result is a new resource that is not
        /// ReadOnly and has no AutoFix.
        /// </summary>
        public GameResource GetRandom() => new GameResource(type, value.GetRandom());
    }
    #endregion
    /// <summary>
    /// 資源
    /// </summary>
    [System.Serializable]
    public class GameResource : ILinkable, IResourceTyped, System.IComparable<GameResource>
    {
        [SerializeField] StoryResource type;
        [SerializeField] int value;

        public OnGameResourceChange OnChange { get; set; }
        public int Value => value;
        public StoryResource Type => type;
        public bool AutoFix { get; set; }
        public bool ReadOnly { get; set; }
        /// <summary>
        /// True at or below the type's Min, and never true when the minimum is infinite.
        /// </summary>
        public bool IsMinValue => value <= type.Min && !type.MinInfinity;

        /// <summary>
        /// Per-instance lock used by the mutating and query methods; Fix and IsWillChange take it
        /// again inside other locked calls, which C# lock allows on the same thread.
        /// </summary>
        object mutex = new object();

        public GameResource()
        {
        }

        /// <summary>
        /// Copies only the type and value, so OnChange, AutoFix and ReadOnly start at their
        /// defaults.
        /// </summary>
        public GameResource(GameResource origin)
        {
            if (origin == null) throw new System.ArgumentNullException(nameof(origin));

            type = origin.Type;
            value = origin.value;
        }

        public GameResource(StoryResource type, int value = 0)
        {
            this.type = type;
            this.value = value;
        }

        protected bool Equals(GameResource other)
        {
            return value == other.value && Equals(type, other.type);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            // Requires the exact same runtime type, so a subclass instance never equals a base
            // instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((GameResource) obj);
        }

        /// <summary>
        /// 修正數值到Min與Max之間
        /// </summary>
        /// <param name="context">資源情境</param>
        public void Fix(GameResources context = null)
        {
            lock (mutex)
            {
                this.value = CalculateFixedValue(value, context);
            }
        }

        /// <summary>
        /// 計算結果
        /// </summary>
        /// <param name="newValue"></param>
        /// <param name="context">資源情境</param>
        /// <returns></returns>
        public int CalculateFixedValue(int newValue, GameResources context = null)
        {
            // Max comes from the context when one is given, otherwise from the type, while Min
            // always comes from the type. With Max 10 and Min 0, 12 becomes 10 and -3 becomes 0;
            // each infinity flag switches off its own bound.
            int maxValue = context?.GetMax(Type) ?? Type.Max;
            if (newValue > maxValue && !type.MaxInfinity)
            {
                return maxValue;
            }

            if (newValue < type.Min && !type.MinInfinity)
            {
                return type.Min;
            }

            return newValue;
        }

        /// <summary>
        /// 取得數值
        /// </summary>
        /// <param name="incValue">正負整數，例如 5、-3</param>
        /// <param name="context">資源情境</param>
        /// <returns>修正後實際改變的數量</returns>
        public int GetIncChange(int incValue, GameResources context)
        {
            lock (mutex)
            {
                // Previews without writing: a value of 8 with incValue 5 and Max 10 clamps to 10,
                // so 2 is returned.
                var oldValue = Value;
                var fixedValue = this.CalculateFixedValue(Value + incValue, context);
                var changeValue = fixedValue - oldValue;
                return changeValue;
            }
        }

        /// <summary>
        /// 取得金錢的正負改變
        /// </summary>
        /// <param name="incValue">正負整數，例如 5、-3</param>
        /// <param name="context">資源情境</param>
        /// <returns>正為賺錢，負為花錢</returns>
        public int GetIncProfitChange(int incValue, GameResources context)
        {
            lock (mutex)
            {
                var oldValue = Value;
                var fixedValue = this.CalculateFixedValue(Value + incValue, context);
                var changeValue = fixedValue - oldValue;
                // For Unnecessary types the sign is flipped: a value of 8 with incValue -3 becomes
                // 5, and +3 is returned, so losing an unnecessary resource counts as gain.
                if (Type.Unnecessary)
                {
                    return oldValue - fixedValue;
                }

                return changeValue;
            }
        }

        /// <summary>
        /// 取得該資源數值的權重
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public int GetWeight(GameResources context) => this.CalculateWeight(value, context);

        /// <summary>
        /// 計算指定數值的權重
        /// </summary>
        /// <param name="newValue"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public int CalculateWeight(int newValue, GameResources context) => CalculateWeight(Type, newValue, context);

        /// <summary>
        /// 靜態計算指定數值的權重
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static int CalculateWeight(StoryResource type, int value, GameResources context)
        {
            // The factor stays 0 without a context or when the context lacks this type. Weight is
            // value × NeedFactor × (1 − factor), truncated by the int cast: 10 × 2 × 0.75 = 15.
            float resourceValueFactor = 0;
            if (context != null && context.Has(type))
            {
                resourceValueFactor = context.GetValueFactor(type);
            }

            return (int) (value * type.NeedFactor * (1f - resourceValueFactor));
        }

        /// <summary>
        /// 數值增減
        /// </summary>
        /// <param name="value">正負整數，例如 5、-3</param>
        /// <param name="context">資源情境</param>
        /// <param name="changeLogRequest">異動記錄資料</param>
        public void Inc(int value, GameResources context = null,
            GameResourceChangeLogRequest changeLogRequest = default)
        {
            // Checked before taking the lock, so a read-only resource throws without touching the
            // value.
            if (ReadOnly)
            {
                throw new System.InvalidOperationException(
                    $"Cannot inc({value}) for resource({type} = {this.value}), it's read only");
            }

            lock (mutex)
            {
                var oldValue = this.value;
                this.value += value;
                // Clamping happens only when the resource or the context has AutoFix; otherwise
                // the raw sum can lie outside the bounds.
                if (this.AutoFix || context?.AutoFix is true)
                {
                    Fix(context);
                }

                // Logging and OnChange happen only on a net change: at Max 10 with AutoFix, Inc(3)
                // ends at 10 and records nothing. A default request has no Log, so its Add does
                // nothing.
                if (oldValue != this.value)
                {
                    changeLogRequest.Add(this.Type, this.value - oldValue);
                    OnChange?.Invoke(this.value, oldValue);
                }
            }
        }

        /// <summary>
        /// 數值減少
        /// </summary>
        /// <param name="value">整數，例如 5</param>
        /// <param name="context">資源情境</param>
        /// <param name="changeLogRequest">異動記錄資料</param>
        public void Dec(int value, GameResources context = null, GameResourceChangeLogRequest changeLogRequest = default)
        {
            Inc(-value, context, changeLogRequest);
        }

        /// <summary>
        /// 設置數值
        /// </summary>
        /// <param name="value">整數，例如 5、-3</param>
        /// <param name="context">資源情境</param>
        /// <param name="changeLogRequest">異動記錄資料</param>
        public void Set(int value, GameResources context = null, GameResourceChangeLogRequest changeLogRequest = default)
        {
            if (ReadOnly)
            {
                throw new System.InvalidOperationException(
                    $"Cannot set({value}) for resource({type} = {this.value}), it's read only");
            }

            lock (mutex)
            {
                var oldValue = this.value;
                this.value = value;
                if (this.AutoFix || context?.AutoFix is true)
                {
                    Fix(context);
                }

                if (oldValue != this.value)
                {
                    changeLogRequest.Add(this.Type, this.value - oldValue);
                    OnChange?.Invoke(this.value, oldValue);
                }
            }
        }

        /// <summary>
        /// 初始化整數
        /// </summary>
        /// <param name="context">資源情境</param>
        public void Reset(GameResources context = null)
        {
            if (ReadOnly)
            {
                throw new System.InvalidOperationException(
                    $"Cannot reset({value}) for resource({type} = {value}), it's read only");
            }

            lock (mutex)
            {
                var oldValue = value;
                // Reset clamps regardless of AutoFix and writes no change-log entry, but it still
                // raises OnChange with (new, old).
                this.value = Type.InitialValue;
                Fix(context);
                if (oldValue != value)
                {
                    OnChange?.Invoke(value, oldValue);
                }
            }
        }

        /// <summary>
        /// 數值改變可行性
        /// </summary>
        /// <param name="otherValue">異動資源</param>
        /// <param name="context">資源情境</param>
        /// <returns>是否可以改變兩者資源</returns>
        public bool IsWillChange(GameResource otherValue, GameResources context)
        {
            lock (mutex)
            {
                // The max is looked up in the context for otherValue's type. True when there is
                // room in the change's direction: an increase needs no max or the value below the
                // max, and a decrease needs no min or the value above the min. A zero change
                // always gives false; at value 10 with max 10, +2 gives false.
                var maxValue = context?.GetMax(otherValue.type) ?? Type.Max;
                return otherValue.value > 0 && Type.MaxInfinity ||
                       otherValue.value > 0 && value < maxValue && !Type.MaxInfinity ||
                       otherValue.value < 0 && Type.MinInfinity ||
                       otherValue.value < 0 && value > Type.Min && !Type.MinInfinity;
            }
        }

        /// <summary>
        /// 獲利可行性
        /// </summary>
        /// <param name="otherValue"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public bool IsWillProfitChange(GameResource otherValue, GameResources context)
        {
            lock (mutex)
            {
                // For Unnecessary types a profit is a decrease, so any increase is rejected; for
                // other types only increases qualify. A zero change passes the Unnecessary branch
                // but fails in IsWillChange.
                if (Type.Unnecessary)
                {
                    if (otherValue.value > 0) return false;
                }
                else
                {
                    if (otherValue.value <= 0) return false;
                }
            }

            // Runs after the lock is released; IsWillChange takes the lock again itself.
            return IsWillChange(otherValue, context);
        }

        /// <summary>
        /// 支出可行性
        /// </summary>
        /// <param name="otherValue"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public bool IsWillAntiProfitChange(GameResource otherValue, GameResources context)
        {
            lock (mutex)
            {
                // Mirror of IsWillProfitChange: for Unnecessary types a spend is an increase, and
                // for others only decreases qualify.
                if (Type.Unnecessary)
                {
                    if (otherValue.value < 0) return false;
                }
                else
                {
                    if (otherValue.value >= 0) return false;
                }
            }

            return IsWillChange(otherValue, context);
        }

        public override string ToString()
        {
            // The type's format string is localised with the value, and the type title is appended
            // when the type asks for it.
            var text = L18N.T(Type.ViewTextFormat, value);
            if (Type.ViewTextFormatWithName)
            {
                text += $" {Type.Title}";
            }

            return text;
        }

        public string ToRichText()
        {
            return RichTexts.Link(this);
        }

        public StoryResource GetResourceType() => Type;

        public string ToStringWithSign()
        {
            // Only positive values get an explicit plus sign; zero and negatives use default
            // formatting.
            return L18N.T(type.ViewTextFormat, value > 0 ? $"+{value}" : $"{value}");
        }

        /// <summary>
        /// 取得相反數值資源
        /// </summary>
        /// <returns></returns>
        public GameResource Invert()
        {
            lock (mutex)
            {
                return new GameResource(type, -value);
            }
        }

        /// <summary>
        /// The link id has the form "resource:&lt;type name&gt;:&lt;value&gt;", so equal amounts of
        /// the same type share an id.
        /// </summary>
        public string GetLinkID() => $"resource:{type.Name}:{value}";
        public string GetLinkName() => ToString();
        public string GetLinkSignName() => ToStringWithSign();
        public Sprite GetLinkIcon() => type.ViewUiIcon;

        public Color? GetLinkColor() => type.ViewColor;

        public int CompareTo(GameResource other)
        {
            // Any instance sorts after null, and only values are compared, so resources of
            // different types can compare as equal.
            if (ReferenceEquals(this, other)) return 0;
            if (other is null) return 1;
            return value.CompareTo(other.value);
        }

        /// <summary>
        /// 極度需要
        /// </summary>
        /// <returns></returns>
        public bool IsVeryNeed() => Value <= Type.VeryNeedRequired;

        #region Level

        /// <summary>
        /// The level helpers pass the current value to the type's level table.
        /// </summary>
        public bool IsAsLevel => Type.IsAsLevel;
        public StoryResourceLevel GetLevel() => Type.GetLevel(Value);
        public Color? GetLevelColor() => Type.GetLevelColor(Value);

        #endregion
    }
}
