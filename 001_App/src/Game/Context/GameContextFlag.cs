/*
 * Reads a persisted integer flag from PlayerPrefs and treats any stored value of 1 or more as set.
 */
using System;
using UnityEngine;

namespace App.Game.Context {
    [Serializable]
    public class GameContextFlag : IGameContextCondition {
        public string Name;

        public bool IsTrue(object source = null) {
            return PlayerPrefs.GetInt("Flags." + Name, 0) >= 1;
        }
    }
}
