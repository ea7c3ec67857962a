/// <summary>
/// Builds the best-friends request, combining the base method and requestId with a params object of
/// level and season.
/// </summary>
public class FriendsServerMessage : BaseServerMessage
{
		public FriendMessageParams @params;

		public FriendsServerMessage ()
		{
				method = "friends/get_best_friends_mobile";
				@params = new FriendMessageParams();
		}
		
		public string ToJsonString ()
		{
				JsonObject.JSON json = ToJsonObject ();
				json.fields.Add (PARAMS_KEY, @params.ToJsonObject ());
				return json.serialized;
		}
}
