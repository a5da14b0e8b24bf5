/*
 * Named integer counter stored in the game universe under "counter.<name>". Copies of the struct
 * with the same name share one stored value, and the struct itself holds only the name and the
 * fallback value.
 */
using App.DB.Support;
using Common.DI;

namespace App.Game
{
    public readonly struct GameUniverseCounter
    {
        private readonly string name;
        private readonly int defaultValue;

        public string Name => name;

        public int Value
        {
            get {
                // Copied into locals because a lambda inside a struct cannot capture this.
                var (key, defaultValue) = ($"counter.{Name}", this.defaultValue);
                return Deps.Universe.Apply(it => it.GetValue(key, defaultValue), defaultValue);
            }
            // With no universe (GetOrDefault is null) the write is skipped. Inc and Dec read and
            // then write back in two separate steps.
            set => Deps.Universe.GetOrDefault?.SetValue($"counter.{Name}", value);
        }

        public GameDate? UpdatedAt => Deps.Universe.GetOrDefault?.GetValueUpdatedAt($"counter.{Name}");

        public GameUniverseCounter(string name, int def = 0)
        {
            this.name = name;
            this.defaultValue = def;
        }

        public void Inc() => Value++;

        public void Dec() => Value--;

        public void Reset() => Value = defaultValue;
    }
}
