// Stand-in for the Steamworks platform service (plain): achievements set and stores made are
// recorded for the caller to read. No connection to any service.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        public static readonly HashSet<string> Achievements = new HashSet<string>();
        public static readonly HashSet<string> Stored = new HashSet<string>();
        static SteamUserStats() { UnityEngine.EngineHost.Resetting += () => { Achievements.Clear(); Stored.Clear(); }; }
        public static bool SetAchievement(string name) { Achievements.Add(name); return true; }
        public static bool StoreStats()
        {
            Stored.UnionWith(Achievements);
            return true;
        }
    }
}
