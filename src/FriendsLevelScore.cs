/*
 * Holds a season and level number together with friends' progress on that level, and converts it
 * to and from JSON where friends form an array of FriendProgress objects. ReadFromJson replaces
 * Friends with a new list. GetEllaVexPersonData turns each non-null entry into an
 * EllaVexPersonData through InitWithFriendProgress.
 */
using System.Collections.Generic;
using System.Linq;


public class FriendsLevelScore
{
	public int Season;
	
	public int Level;
	
	public List<FriendProgress> Friends;
	
	const string SEASON_KEY = "Season";
	const string LEVEL_KEY = "Level";
	const string FRIENDS_KEY = "Friends";
	
	public JsonObject.JSON ToJsonObject()
	{
		JsonObject.JSON json = new JsonObject.JSON ();
		
		json.fields.Add (SEASON_KEY, Season);
		
		json.fields.Add (LEVEL_KEY, Level);
		
		// Friends must be non-null with no null entries here, since its count sizes the array and
		// each element is serialized directly.
		JsonObject.JSON[] friendsData = new JsonObject.JSON[Friends.Count];
		
		for (int i = 0; i < friendsData.Length; i++)
		{
			friendsData[i] = Friends[i].ToJsonObject();
		}
		
		json.fields.Add (FRIENDS_KEY, friendsData);
		
		return json;
	}

	public void ReadFromJson(JsonObject.JSON jsonObject)
	{
		Season = jsonObject.ToInt (SEASON_KEY);
		
		Level = jsonObject.ToInt (LEVEL_KEY);
		
		JsonObject.JSON[] friendsData = jsonObject.ToArray<JsonObject.JSON> (FRIENDS_KEY);
		
		// A fresh list is built on each read, so entries from any earlier read are dropped.
		Friends = new List<FriendProgress> ();
		
		for (int i = 0; i < friendsData.Length; i++)
		{
			FriendProgress friendProgress = new FriendProgress();
			
			friendProgress.ReadFromJson(friendsData[i]);
			
			Friends.Add(friendProgress);
		}
	}
	
	public List<EllaVexPersonData> GetEllaVexPersonData()
	{
		List<EllaVexPersonData> result = new List<EllaVexPersonData> ();
		
		foreach (var fProgress in Friends)
		{
			if (fProgress != null)
			{
				EllaVexPersonData personData = new EllaVexPersonData();
				
				personData.InitWithFriendProgress(fProgress);
				
				result.Add(personData);
			}
		}
		
		return result;
	}
}
