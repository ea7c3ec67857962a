/*
 * Lists how many of each colour and object a level asks for.
 */
namespace LevelLoading
{
	public class LevelTargetItem
	{
		public int allcolor;

		public int red;

		public int green;

		public int blue;

		public int yellow;

		public int purple;

		public int orange;

		public int white;

		public int mole;

		public int root;

		public int cabbageButterfly;

		/// <summary>
		/// Counts the fields above zero among allcolor and the seven colours; mole, root and
		/// cabbageButterfly are not counted. With red 10, blue 5 and the rest 0, the result is 2.
		/// </summary>
		public int getCount()
		{
			int count = 0;
			if (allcolor > 0)
			{
				count++;
			}
			if (red > 0)
			{
				count++;
			}
			if (green > 0)
			{
				count++;
			}
			if (blue > 0)
			{
				count++;
			}
			if (yellow > 0)
			{
				count++;
			}
			if (purple > 0)
			{
				count++;
			}
			if (orange > 0)
			{
				count++;
			}
			if (white > 0)
			{
				count++;
			}
			return count;
		}
	}
}
