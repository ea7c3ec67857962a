/*
 * Describes one cell of loaded level data: a tile name plus a count or flag for each extra object
 * on the cell.
 */
namespace LevelLoading
{
	public class LevelItem
	{
		public int worm;

		public bool star;

		public string tile;

		public int bomb;

		public int stone;

		/// <summary>
		/// The @ lets the field use the C# keyword lock as its name.
		/// </summary>
		public int @lock;

		public int crate;

		public bool sand;

		public int locust;

		public int nest;

		public bool destroyer;

		public int spider;

		public bool net;

		public int root;

		public bool mole;

		public int cannon;

		public bool rock;

		public bool snail;

		public int cabbage;

		public int cabbageButterfly;

		public int cocoon;
	}
}
