// Stand-in for Steamworks.NET's SteamManager component: it tries to start the Steam API when it wakes, which fails when Steam is not running, so Initialized stays false.
using Steamworks;
using UnityEngine;

[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
    private static SteamManager instance;
    private bool initialized;

    public static bool Initialized => instance != null && instance.initialized;

    protected virtual void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        initialized = SteamAPI.Init();
        if (!initialized) Debug.LogWarning("[Steamworks.NET] SteamAPI.Init() failed: Steam is not running.");
    }

    protected virtual void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}
