namespace AchievementHelper.Services
{
    /// <summary>
    /// Biome progression order; detail entries are grouped by this value, so the order matters.
    /// </summary>
    public enum BiomeTier
    {
        Meadows,
        BlackForest,
        Ocean,
        Swamp,
        Mountain,
        Plains,
        Mistlands,
        Ashlands,
        DeepNorth,
        Uncategorized
    }
}
