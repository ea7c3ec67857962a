/// <summary>
/// Carries what the game scene won over to the map scene, which shows the windows for it once it
/// is loaded: the championship, the opened treasure bag and the found collection item.
/// </summary>
public static class GameToMapWindowsRedirect
{
    public static EndBattleResult ChampionshipResult { get; private set; }
    public static int ChampionshipSeason { get; private set; }
    public static int ChampionshipLevel { get; private set; }
    /// <summary>
    /// The bag opened by the win, or -1.
    /// </summary>
    public static int TreasureBagIndex { get; private set; } = -1;
    public static EndBattleResult TreasureResult { get; private set; }
    public static EndBattleResult ItemFoundResult { get; private set; }

    public static void SetShowChampionshipWindow(EndBattleResult result, int season, int level)
    {
        ChampionshipResult = result;
        ChampionshipSeason = season;
        ChampionshipLevel = level;
    }

    public static void SetShowTreasureWindow(int bagIndex, EndBattleResult result)
    {
        TreasureBagIndex = bagIndex;
        TreasureResult = result;
    }

    /// <summary>
    /// Kept only when the win found a collection item.
    /// </summary>
    public static void SetShowItemFoundWindow(EndBattleResult result)
    {
        ItemFoundResult = result != null && result.ItemInCollection ? result : null;
    }
}
