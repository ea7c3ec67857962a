/*
 * Holds one float per colour, used as a level's factor in SeasonLevel.
 */
namespace LevelLoading
{
	public class Factor
	{
		public float blue;

		public float green;

		public float orange;

		public float purple;

		public float red;

		public float white;

		public float yellow;
	}
}
