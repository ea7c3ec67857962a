/*
 * Holds a user's social data and converts it to and from one JSON string. The data is three lists
 * (friend progress, app friends and invitable friends), an optional user profile, and a fixed grid
 * of friend scores indexed by season and level. ToJsonString writes every part. ReadFromJson
 * replaces the lists and the profile. Scores from the JSON are written into the existing grid
 * rather than a new one, so cells the JSON does not cover keep what they held.
 */
using JsonObject;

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
		// The first index is the season and the second the level, as
		// SocialDataSaver.SaveFriendsScore indexes it. Every cell starts null.
		FriendsScore                = new FriendsLevelScore[167, 20];
	}
	
	public string ToJsonString()
	{
		JSON json = new JSON();
		
		// With no profile, the "UserProfile" key is left out entirely.
		if (UserProfile != null)
		{
			json.fields.Add(USER_PROFILE_KEY, UserProfile.ToJsonObject());
		}
		
		// ToJsonObject is called on every element, so none of the three arrays may contain a null
		// entry.
		JSON[] friendsProgressJson = new JSON[FriendsProgress.Length];

		for (int i = 0; i < friendsProgressJson.Length; i++)
		{
			friendsProgressJson[i] = FriendsProgress[i].ToJsonObject();
		}
		
		JSON[] appFriendsJson = new JSON[AppFriends.Length];

		for (int i = 0; i < appFriendsJson.Length; i++)
		{
			appFriendsJson[i] = AppFriends[i].ToJsonObject();
		}
		
		JSON[] invitableFriendsJson = new JSON[InvitableFriends.Length];

		for (int i = 0; i < invitableFriendsJson.Length; i++)
		{
			invitableFriendsJson[i] = InvitableFriends[i].ToJsonObject();
		}
		
		json.fields.Add(FRIENDSPROGRESS_KEY, friendsProgressJson);
		json.fields.Add(APPFRIENDS_KEY, appFriendsJson);
		json.fields.Add(INVITABLEFRIENDS_KEY, invitableFriendsJson);

		// Each of the 167 rows becomes an object {"levels": [...]} with 20 slots. Null cells stay
		// null slots, which keeps each score at its position. For example, a score at [2, 5] lands
		// in the sixth slot of the third row object.
		JSON[] seasonScores = new JSON[FriendsScore.GetLength(0)];

		for (int i = 0; i < FriendsScore.GetLength(0); i++)
		{
			seasonScores[i] = new JSON();
			JSON[] levelScore = new JSON[FriendsScore.GetLength(1)];		
			
			for (int j = 0; j < FriendsScore.GetLength(1); j++)
			{
				if (FriendsScore[i, j] != null)
				{
					levelScore[j] =  FriendsScore[i, j].ToJsonObject();
				}
			}
			seasonScores[i].fields.Add(LEVELS_KEY, levelScore);			
		}
		
		json.fields.Add(FRIENDS_SCORE_KEY, seasonScores);
		
		return json.serialized;
	}
	
	public void ReadFromJson(string text)
	{
		JSON json = new JSON(text);
		// A profile is always created here, so UserProfile is never null after reading.
		// SocialDataSaver.GetUserProfile therefore treats an empty Uid as no profile.
		UserProfile = new SocialProfile();
		UserProfile.ReadFromJson(json.ToJSON(USER_PROFILE_KEY));	
		
		JSON[] friendsProgressJson = json.ToArray<JSON>(FRIENDSPROGRESS_KEY);
		FriendsProgress = new FriendProgress[friendsProgressJson.Length];
		for (int i = 0; i < FriendsProgress.Length; i++)
		{
			FriendsProgress[i] = new FriendProgress();
			FriendsProgress[i].ReadFromJson(friendsProgressJson[i]);
		}
		
		JSON[] appFriendsJson = json.ToArray<JSON>(APPFRIENDS_KEY);

		AppFriends = new SocialProfile[appFriendsJson.Length];
		for (int i = 0; i < AppFriends.Length; i++)
		{
			AppFriends[i] = new SocialProfile();
			AppFriends[i].ReadFromJson(appFriendsJson[i]);
		}
		
		JSON[] invitableFriendsJson = json.ToArray<JSON>(INVITABLEFRIENDS_KEY);

		InvitableFriends = new SocialProfile[invitableFriendsJson.Length];
		for (int i = 0; i < InvitableFriends.Length; i++)
		{
			InvitableFriends[i] = new SocialProfile();
			InvitableFriends[i].ReadFromJson(invitableFriendsJson[i]);
		}

		JSON[] seasonScores = json.ToArray<JSON>(FRIENDS_SCORE_KEY);
		
		for (int i = 0; i < seasonScores.Length; i++)
		{
			JSON[] levelScore = seasonScores[i].ToArray<JSON>(LEVELS_KEY);
			for (int j = 0; j < levelScore.Length; j++)
			{
				// Rows or levels beyond the grid's 167 by 20 bounds are dropped, and null slots
				// are skipped. Either way, the cell keeps its previous value.
				if (i < FriendsScore.GetLength(0) && j < FriendsScore.GetLength(1) && levelScore[j] != null)
				{
					FriendsScore[i, j] = new FriendsLevelScore();
					FriendsScore[i, j].ReadFromJson(levelScore[j]);
				}
			}
		}
	}
}
