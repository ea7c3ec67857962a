/// <summary>
/// What a win changed: first win, next level or season, and the bags that opened.
/// </summary>
public class EndBattleResult
{
	public LevelEndData levelWinData;
	public bool IsFirstWin;
	public bool ItemInCollection;
	public bool IsNewLevel;
	public bool IsNewSeason;
	public bool IsNextSeasonLocked;
	public bool[] BagOpened;

	public EndBattleResult()
	{
		BagOpened = new bool[3];
	}

	/// <summary>
	/// Index of the bag this win opened, the highest one if several; -1 when none.
	/// </summary>
	public int GetOpenedBagIndex()
	{
		for (int i = BagOpened.Length - 1; i >= 0; i--)
		{
			if (BagOpened[i])
			{
				return i;
			}
		}

		return -1;
	}
}
