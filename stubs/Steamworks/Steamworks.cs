// Stand-in for Steamworks.NET: Steam counts as running, and the user's achievements live in a plain local store, a
// file under Application.persistentDataPath that StoreStats writes and the first use reads.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Steamworks
{
    public static class SteamAPI
    {
        public static bool Init() => true;
    }

    public static class SteamUserStats
    {
        private static readonly object mutex = new object();
        private static HashSet<string> achieved;
        private static string loadedFrom;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "SteamUserStats.txt");

        /// <summary>The store of the current data folder, read from its file on first use.</summary>
        private static HashSet<string> Achieved
        {
            get
            {
                if (achieved == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    achieved = File.Exists(FilePath) ? new HashSet<string>(File.ReadAllLines(FilePath).Where(it => it != "")) : new HashSet<string>();
                }
                return achieved;
            }
        }

        public static bool SetAchievement(string pchName)
        {
            lock (mutex) Achieved.Add(pchName);
            return true;
        }

        public static bool ClearAchievement(string pchName)
        {
            lock (mutex) Achieved.Remove(pchName);
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            lock (mutex) pbAchieved = Achieved.Contains(pchName);
            return true;
        }

        public static bool StoreStats()
        {
            lock (mutex)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllLines(FilePath, Achieved.OrderBy(it => it));
            }
            return true;
        }
    }

    public static class SteamFriends
    {
        public static void ActivateGameOverlayToWebPage(string pchURL) => Debug.Log("Steam overlay opens the web page (nothing is shown here): " + pchURL);
    }
}
