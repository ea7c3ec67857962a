using JsonObject;

/// <summary>
/// Holds all social data and converts it to and from one JSON string.
/// </summary>
public class SocialDataContainer
{
	public FriendProgress[] FriendsProgress;
	public SocialProfile[] AppFriends;
	public SocialProfile[] InvitableFriends;
	public FriendsLevelScore[,] FriendsScore;
	public SocialProfile UserProfile;

	private const string FRIENDSPROGRESS_KEY   = "FriendsProgress";
	private const string APPFRIENDS_KEY        = "AppFriends";
	private const string INVITABLEFRIENDS_KEY  = "InvitableFriends";
	private const string FRIENDS_SCORE_KEY     = "FriendsScore";
	private const string LEVELS_KEY            = "levels";
	private const string USER_PROFILE_KEY      = "UserProfile";

	public SocialDataContainer()
	{
		FriendsProgress             = new FriendProgress[0];
		AppFriends                  = new SocialProfile[0];
		InvitableFriends            = new SocialProfile[0];
		// Fixed grid of 167 seasons by 20 levels; an empty slot is null.
		FriendsScore                = new FriendsLevelScore[167, 20];
	}
	
	public string ToJsonString()
	{
		JSON json = new JSON();
		
		if (UserProfile != null)
		{
			var s = UserProfile.ToJsonObject();
			json.fields.Add(USER_PROFILE_KEY, s);
		}
		
		JSON[] fs = new JSON[FriendsProgress.Length];

		for (int i = 0; i < fs.Length; i++)
		{
			fs[i] = FriendsProgress[i].ToJsonObject();
		}
		
		JSON[] ads = new JSON[AppFriends.Length];

		for (int i = 0; i < ads.Length; i++)
		{
			ads[i] = AppFriends[i].ToJsonObject();
		}
		
		JSON[] iffs = new JSON[InvitableFriends.Length];

		for (int i = 0; i < iffs.Length; i++)
		{
			iffs[i] = InvitableFriends[i].ToJsonObject();
		}
		
		json.fields.Add(FRIENDSPROGRESS_KEY, fs);
		json.fields.Add(APPFRIENDS_KEY, ads);
		json.fields.Add(INVITABLEFRIENDS_KEY, iffs);

		// Every season is written as an object with a 20-slot "levels" array, even when all of its
		// slots are null.
		JSON[] weekScore = new JSON[FriendsScore.GetLength(0)];

		for (int i = 0; i < FriendsScore.GetLength(0); i++)
		{
			weekScore[i] = new JSON();
			JSON[] levelScore = new JSON[FriendsScore.GetLength(1)];		
			
			for (int j = 0; j < FriendsScore.GetLength(1); j++)
			{
				if (FriendsScore[i, j] != null)
				{
					levelScore[j] =  FriendsScore[i, j].ToJsonObject();
				}
			}
			weekScore[i].fields.Add(LEVELS_KEY, levelScore);			
		}
		
		json.fields.Add(FRIENDS_SCORE_KEY, weekScore);
		
		return json.serialized;
	}
	
	public void ReadFromJson(string text)
	{
		JSON json = new JSON(text);
		// A profile is created even when the key is absent, and it ends up with no Uid.
		UserProfile = new SocialProfile();
		UserProfile.ReadFromJson(json.ToJSON(USER_PROFILE_KEY));	
		
		JSON[] fs = json.ToArray<JSON>(FRIENDSPROGRESS_KEY);
		FriendsProgress = new FriendProgress[fs.Length];
		for (int i = 0; i < FriendsProgress.Length; i++)
		{
			FriendsProgress[i] = new FriendProgress();
			FriendsProgress[i].ReadFromJson(fs[i]);
		}
		
		JSON[] ads = json.ToArray<JSON>(APPFRIENDS_KEY);

		AppFriends = new SocialProfile[ads.Length];
		for (int i = 0; i < AppFriends.Length; i++)
		{
			AppFriends[i] = new SocialProfile();
			AppFriends[i].ReadFromJson(ads[i]);
		}
		
		JSON[] ivs = json.ToArray<JSON>(INVITABLEFRIENDS_KEY);

		InvitableFriends = new SocialProfile[ivs.Length];
		for (int i = 0; i < InvitableFriends.Length; i++)
		{
			InvitableFriends[i] = new SocialProfile();
			InvitableFriends[i].ReadFromJson(ivs[i]);
		}

		JSON[] weekScore = json.ToArray<JSON>(FRIENDS_SCORE_KEY);
		
		// FriendsScore is not reset here. Slots that are null or missing in the JSON keep their
		// earlier values, and entries beyond 167×20 are dropped.
		for (int i = 0; i < weekScore.Length; i++)
		{
			JSON[] levelScore = weekScore[i].ToArray<JSON>(LEVELS_KEY);
			for (int j = 0; j < levelScore.Length; j++)
			{
				if (i < FriendsScore.GetLength(0) && j < FriendsScore.GetLength(1) && levelScore[j] != null)
				{
					FriendsScore[i, j] = new FriendsLevelScore();
					FriendsScore[i, j].ReadFromJson(levelScore[j]);
				}
			}
		}
	}
}
