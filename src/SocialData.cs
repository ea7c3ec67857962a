/*
 * Holds a social network login (network type, user id, access token and the previous type) and
 * converts it to and from JSON under the same four keys. Both network types are stored as their
 * integer enum values, and ReadFromJson casts back whatever integer it finds without checking that
 * it names a defined SocialNetworkType.
 */
using System;


public class  SocialData
{
	public SocialNetworkType Type;
	
	public string UserId;
	
	public string AccessToken;
	
	public SocialNetworkType PrevType;
	
	const string KEY_TYPE = "Type";
	const string KEY_USER_ID = "UserId";
	const string KEY_ACCESS_TOKEN = "AccessToken";
	const string KEY_PREV_TYPE = "PrevType";
	
	public void ReadFromJson(JsonObject.JSON json)
	{
		Type = (SocialNetworkType)json.ToInt (KEY_TYPE);
		UserId = json.ToString (KEY_USER_ID);
		AccessToken = json.ToString (KEY_ACCESS_TOKEN);
		PrevType = (SocialNetworkType)json.ToInt (KEY_PREV_TYPE);

	}
	
	public string ToJsonString()
	{
		JsonObject.JSON json = new JsonObject.JSON ();
		json.fields.Add (KEY_TYPE, (int)Type);
		json.fields.Add (KEY_USER_ID, UserId);
		json.fields.Add (KEY_ACCESS_TOKEN, AccessToken);
		json.fields.Add (KEY_PREV_TYPE, (int)PrevType);

		return json.serialized;
	}
}
