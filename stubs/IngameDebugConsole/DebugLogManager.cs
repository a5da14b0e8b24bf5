// Stand-in for IngameDebugConsole's DebugLogManager: the console window's open state (never drawn, so never open) and
// the callbacks the game sets for its showing and hiding.
using System;
using UnityEngine;

namespace IngameDebugConsole
{
    public class DebugLogManager : MonoBehaviour
    {
        public static DebugLogManager Instance { get; private set; }

        public Action OnLogWindowShown;
        public Action OnLogWindowHidden;
        public bool IsLogWindowVisible { get; private set; }

        protected virtual void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        protected virtual void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }
    }
}
