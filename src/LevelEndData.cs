/// <summary>
/// Result of a finished level, handed to UserDataHolder.EndBattle.
/// </summary>
public class LevelEndData
{
	public bool IsWin;
	public int Season;
	public int LevelNumber;
	public int Stars;
	public int Points;
}
