/// <summary>
/// Holds one friend's level and score plus an optional social profile. The profile is written only
/// when set, but reading always creates a new SocialProfile and fills it from the "profile" key.
/// </summary>
public class FriendProgress
{
	public SocialProfile profile;
	public int Level;
	public int Score;
	
	const string PROFILE_KEY = "profile";
	const string LEVEL_KEY = "Level";
	const string SCORE_KEY = "Score";
	
	
	public JsonObject.JSON ToJsonObject()
	{
		JsonObject.JSON json = new JsonObject.JSON ();
		
		json.fields.Add (LEVEL_KEY, Level);
		
		json.fields.Add (SCORE_KEY, Score);
		
		if (profile != null)
		{
			json.fields.Add (PROFILE_KEY, profile.ToJsonObject());
		}
		
		return json;
	}
	
	public void ReadFromJson(JsonObject.JSON jsonObject)
	{
		Level = jsonObject.ToInt (LEVEL_KEY);
		
		Score = jsonObject.ToInt (SCORE_KEY);
		
		profile = new SocialProfile ();
		profile.ReadFromJson (jsonObject.ToJSON(PROFILE_KEY));
	}
}
