using Common.DI;
using static Common.Types.L18N;
using static App.View.GameWindows;

namespace App.Game
{
    /// <summary>
    /// A named on/off flag in the universe store, with an optional message shown when entry is
    /// refused.
    /// </summary>
    public readonly struct GameUniverseLocker
    {
        private readonly string name;
        private readonly bool defaultValue;

        public string Name => name;

        public string Message => Deps.Universe.Apply(it => it.GetValue<string>($"locker.{Name}.message", ""));

        public bool IsLocked
        {
            get {
                // Copied into a local because a lambda inside a struct cannot capture this.
                var defaultValue = this.defaultValue;
                return Deps.Universe.Apply(it => it.GetValue($"locker.{Name}", defaultValue));
            }
        }

        public GameUniverseLocker(string name, bool def = false)
        {
            this.name = name;
            this.defaultValue = def;
        }

        /// <summary>
        /// Sets the flag and its message together; without a universe nothing is stored and
        /// IsLocked keeps returning the default.
        /// </summary>
        public void Lock(string message = null) => Deps.Universe.OnExists(it => {
            it.SetValue($"locker.{Name}", true);
            it.SetValue($"locker.{Name}.message", message);
        });

        public void Unlock() => Deps.Universe.OnExists(it => {
            it.SetValue($"locker.{Name}", false);
            it.SetValue($"locker.{Name}.message", null);
        });

        /// <summary>
        /// Returns false while locked, telling the player why only when a message was stored; a
        /// null or empty message refuses silently.
        /// </summary>
        public bool Enter()
        {
            if (IsLocked)
            {
                var message = this.Message;
                if (!string.IsNullOrEmpty(message)) ShowFailedAction(ExprOrT(message));
                return false;
            }

            return true;
        }
    }
}
