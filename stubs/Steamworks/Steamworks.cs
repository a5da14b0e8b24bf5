// Stand-in for Steamworks.NET as it behaves when Steam is not running: the API does not initialise and every call reports failure.
using UnityEngine;

namespace Steamworks
{
    public static class SteamAPI
    {
        /// <summary>Steam is not running here, so initialisation fails.</summary>
        public static bool Init() => false;
    }

    public static class SteamUserStats
    {
        public static bool SetAchievement(string pchName) => false;
        public static bool ClearAchievement(string pchName) => false;
        public static bool StoreStats() => false;

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            return false;
        }
    }

    public static class SteamFriends
    {
        public static void ActivateGameOverlayToWebPage(string pchURL) => Debug.LogWarning("Steam overlay is not available (Steam is not running): " + pchURL);
    }
}
