// Stand-in for IngameDebugConsole's DebugLogManager: the console window's open state and the callbacks fired when it is shown or hidden; nothing is drawn.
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

        public void ShowLogWindow()
        {
            if (IsLogWindowVisible) return;
            IsLogWindowVisible = true;
            OnLogWindowShown?.Invoke();
        }

        public void HideLogWindow()
        {
            if (!IsLogWindowVisible) return;
            IsLogWindowVisible = false;
            OnLogWindowHidden?.Invoke();
        }
    }
}
