// Stand-in for Steamworks.NET (no Steam client here): achievement states come from an in-memory
// table that the caller fills.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        public static Dictionary<string, bool> Achievements = new Dictionary<string, bool>();

        /// <summary>False when the achievement is unknown, as a failed query.</summary>
        public static bool GetAchievement(string name, out bool achieved) => Achievements.TryGetValue(name, out achieved);
    }
}
