namespace AchievementHelper.Services
{
    /// <summary>
    /// The corner of an inventory slot that holds the '!' badge; TopLeft is the default.
    /// </summary>
    public enum BadgeCorner
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}
