// Stand-in for Steamworks.NET's SteamManager component: it starts the Steam API when it wakes (Steam counts as running here), so Initialized is true once one is in a scene.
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
