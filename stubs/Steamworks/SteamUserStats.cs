// Stand-in for the Steamworks API (Steamworks.NET's SteamUserStats and the SteamManager script):
// the store client is taken as running, and achievements unlocked in this run are kept in memory.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        static readonly HashSet<string> unlocked = new HashSet<string>();

        public static bool GetAchievement(string name, out bool achieved)
        {
            achieved = unlocked.Contains(name);
            return true;
        }

        public static bool SetAchievement(string name)
        {
            unlocked.Add(name);
            return true;
        }

        public static bool StoreStats() => true;
    }
}

public static class SteamManager
{
    public static bool Initialized => true;
}
