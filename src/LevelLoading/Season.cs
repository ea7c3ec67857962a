/*
 * Describes one season of loaded data: its id, description, images and its array of SeasonLevel
 * entries.
 */
namespace LevelLoading
{
	public class Season
	{
		public string _id;

		public string description;

		public string flying_object_name;

		public string level_background;

		public SeasonLevel[] levels;

		public int season;

		public string season_background;

		public string collection_image;
	}
}
