namespace AchievementHelper.Services
{
    /// <summary>
    /// Character counts the current character's stats only; Global adds the other profiles.
    /// </summary>
    public enum ProgressScope
    {
        Character,
        Global
    }
}
