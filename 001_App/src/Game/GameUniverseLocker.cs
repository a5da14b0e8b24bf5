/*
 * Named lock flag stored in the game universe under "locker.<name>", with an optional reason kept
 * beside it under "locker.<name>.message". Callers lock or unlock it and use Enter as a gate that
 * refuses entry while the flag is set, showing the stored reason to the player.
 */
using Common.DI;
using static Common.Types.L18N;
using static App.View.GameWindows;

namespace App.Game
{
    public readonly struct GameUniverseLocker
    {
        private readonly string name;
        private readonly bool defaultValue;

        public string Name => name;

        public string Message => Deps.Universe.GetOrDefault?.GetValue<string>($"locker.{Name}.message", "");

        public bool IsLocked
        {
            get {
                // Copied into locals because a lambda inside a struct cannot capture this.
                var (key, defaultValue) = ($"locker.{Name}", this.defaultValue);
                return Deps.Universe.Apply(it => it.GetValue(key, defaultValue), defaultValue);
            }
        }

        public GameUniverseLocker(string name, bool def = false)
        {
            this.name = name;
            this.defaultValue = def;
        }

        public void Lock(string message = null) => Store($"locker.{Name}", true, message);

        /// <summary>
        /// Clears the stored message together with the flag.
        /// </summary>
        public void Unlock() => Store($"locker.{Name}", false, null);

        private static void Store(string key, bool locked, string message) => Deps.Universe.OnExists(it => {
            it.SetValue(key, locked);
            it.SetValue($"{key}.message", message);
        });

        public bool Enter()
        {
            if (IsLocked)
            {
                var message = this.Message;
                // A null or empty message blocks silently; Message is also null when there is no
                // universe. A non-empty message goes through ExprOrT before it is shown.
                if (!string.IsNullOrEmpty(message)) ShowFailedAction(ExprOrT(message));
                return false;
            }

            return true;
        }
    }
}
