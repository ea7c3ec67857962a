/// <summary>
/// Request params holding a level and a season number, serialized as a two-field JSON object.
/// </summary>
public class FriendMessageParams
{
		public int level;
    		public int season;
		private const string LEVEL_KEY = "level";
    		private const string SEASON_KEY = "season";
		public FriendMessageParams ()
		{
		}

		public JsonObject.JSON ToJsonObject ()
		{
				return new JsonObject.JSON {fields = {{LEVEL_KEY, level},{SEASON_KEY, season}}};
		}
}
