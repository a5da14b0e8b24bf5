/*
 * Base class for systems that the game world ticks. TryTick skips the tick and returns false while
 * the system is disabled or holds any lock key; otherwise it runs Initialize once before the first
 * Tick.
 */
using System.Collections.Generic;
using Common.DI;
using UnityEngine;

namespace App.Game.World {
    public abstract class GameWorldSystem : ScriptableObject, IDestroiable {
        [SerializeField] private bool disabled = false;
        /// <summary>
        /// Each distinct key blocks ticking until it is unlocked. Locking the same key twice needs
        /// only one Unlock.
        /// </summary>
        private readonly ISet<string> locks = new HashSet<string>();
        public virtual GameWorldSystemKind TickKind => GameWorldSystemKind.GAME;
        private bool initialized;

        protected virtual void Initialize() { }
        protected abstract void Tick(GameWorld gameWorld);

        public bool TryTick(GameWorld gameWorld) {
            if (disabled) {
                return false;
            }

            if (locks.Count > 0) {
                return false;
            }

            if (!initialized) {
                Initialize();
                initialized = true;
            }

            Tick(gameWorld);
            return true;
        }

        public void Lock(string key) {
            locks.Add(key);
        }

        public void Unlock(string key) {
            locks.Remove(key);
        }

        public virtual void OnDestroyInstance() {
        }
    }
}
