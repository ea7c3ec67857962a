namespace Data.Seasons
{
    /// <summary>
    /// Kinds of super tile as level settings name them: Super is the super long tile.
    /// </summary>
    public enum SuperTileType
    {
        Horizontal,
        Vertical,
        Cross,
        Super
    }
}
