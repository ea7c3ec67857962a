/// <summary>
/// The furthest level the player may play, and per season the number of levels with a score.
/// </summary>
public class OpenedLevelData
{
	public int OpenedSeason;
	public int OpenedLevel;
	public int[] Conches;

	public OpenedLevelData()
	{
		// One entry per season of UserData.
		Conches = new int[167];
	}
}
