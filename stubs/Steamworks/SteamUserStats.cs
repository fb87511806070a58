// Stands in for Steamworks.SteamUserStats: achievement flags kept in memory (thread-safe).
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        static readonly HashSet<string> _achieved = new HashSet<string>();

        internal static void Clear() { lock (_achieved) _achieved.Clear(); }

        public static bool SetAchievement(string pchName) { lock (_achieved) _achieved.Add(pchName); return true; }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            lock (_achieved) pbAchieved = _achieved.Contains(pchName);
            return true;
        }

        /// <summary>
        /// StoreStats does nothing here; Steam uploads the pending stats and achievements.
        /// </summary>
        public static bool StoreStats() { return true; }
    }
}
