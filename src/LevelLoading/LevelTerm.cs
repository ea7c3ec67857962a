/*
 * Holds five integer terms of a level: bronze, silver, gold, moves and time.
 */
namespace LevelLoading
{
	public class LevelTerm
	{
		public int bronze;

		public int gold;

		public int moves;

		public int silver;

		public int time;
	}
}
