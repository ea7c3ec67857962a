/*
 * Holds one loaded level of a season: its size, colour factors, cell items, target items, moves
 * and the bronze, silver and gold values.
 */
namespace LevelLoading
{
	public class SeasonLevel
	{
		public int cols;

		public Factor factor;

		public bool isBonusLevel;

		public LevelItem[][] items;

		public int level;

		public int need_points;

		public Rewards rewards;

		public int rows;

		public LevelTargetItem target_items;

		public int moves;

		public int bronze;

		public int silver;

		public int gold;

		/// <summary>
		/// Adds one each for worms, stones and bank tiles found anywhere on the grid, however many
		/// cells hold them, to the count from target_items. Null cells are skipped, but items and
		/// target_items must be set. With two worm cells and a red target of 10, the result is 1
		/// plus 1, which is 2.
		/// </summary>
		public int GetTargetsCount()
		{
			bool hasWorms = false;
			bool hasStones = false;
			bool hasChest = false;

			for (int i = 0; i < items.Length; i++)
			{
				for (int j = 0; j < items[i].Length; j++)
				{
					if (items[i][j] != null)
					{
						if (items[i][j].worm > 0)
						{
							hasWorms = true;
						}
						if (items[i][j].stone > 0)
						{
							hasStones = true;
						}
						if (items[i][j].tile == "bank")
						{
							hasChest = true;
						}
					}
				}
			}

			int total = 0;
			if (hasWorms == true)
			{
				total++;
			}
			if (hasStones == true)
			{
				total++;
			}
			if (hasChest == true)
			{
				total++;
			}
			total += target_items.getCount();
			return total;
		}
	}
}
