/*
 * Carries the player data sent with the authentication request and flattens it into one JSON
 * object under fixed keys. Scalar fields and the friends and tutorials arrays are added as they
 * are. The per-season arrays become nested objects keyed by season index, with empty slots
 * skipped: level results go under "levels_complete", unlock flags under "unlocked_levels" and
 * opened bags under "opened_bags_nerf". These are the same keys and shapes that
 * ServerDataModel.Player reads back.
 */
using ServerDataModel;

public class AuthenticationMessageParams
{
		public int age;
		public int app_version;
		public string auth_key;
		public string auth_params;
		public string first_name;
		public string[] friends;
		public string last_name;
		public string ppid;
		public object session;
		public object session_refferer;
		public string mobile_platform;
		public int sex;
		public string type;
		public ServerDataModel.LevelsComplete[] seasons;
		
		public bool[] tutorials_complete;

		public bool[] unlocked_levels;
		public ServerDataModel.OpenedBags [] opened_bags;
		
		private const string AGE_KEY = "age";
		private const string APP_VERSION_KEY = "app_version";
		private const string AUTH_KEY_KEY = "auth_key";
		private const string AUTH_PARAMS_KEY = "auth_params";
		private const string FIRST_NAME_KEY = "first_name";
		private const string FRIENDS_KEY = "friends";
		private const string LAST_NAME_KEY = "last_name";
		private const string PPID_KEY = "ppid";
		private const string PLATFORM_KEY = "mobile_platform";
		private const string SESSION_KEY = "session";
		private const string SESSION_REFFERER_KEY = "session_refferer";
		private const string SEX_KEY = "sex";
		private const string TYPE_KEY = "type";
		private const string LEVELS_COMPLETE_KEY = "levels_complete";
		private const string TUTORIALS_COMPLETE_KEY = "tutorials_complete";
		private const string UNLOCKED_LEVELS_KEY = "unlocked_levels";
		private const string OPENED_BAGS_KEY = "opened_bags";
		private const string OPENED_BAGS_NERF_KEY = "opened_bags_nerf";

		/// <summary>
		/// Arrays start empty rather than null, so the loops in ToJsonObject run zero times and
		/// write empty objects when nothing has been set.
		/// </summary>
		public AuthenticationMessageParams ()
		{
				friends = new string[0];
				seasons = new ServerDataModel.LevelsComplete[0];
				tutorials_complete = new bool[0];

				unlocked_levels = new bool[0];
				opened_bags = new ServerDataModel.OpenedBags[0];
		}

		public JsonObject.JSON ToJsonObject ()
		{
				JsonObject.JSON json = new JsonObject.JSON ();
				json.fields.Add (AGE_KEY, age);
				json.fields.Add (APP_VERSION_KEY, app_version);
				json.fields.Add (AUTH_KEY_KEY, auth_key);
				json.fields.Add (AUTH_PARAMS_KEY, auth_params);
				json.fields.Add (FIRST_NAME_KEY, first_name);
				json.fields.Add (FRIENDS_KEY, friends);
				json.fields.Add (LAST_NAME_KEY, last_name);
				json.fields.Add (PPID_KEY, ppid);
				json.fields.Add (PLATFORM_KEY, mobile_platform);
				json.fields.Add (SESSION_KEY, session);
				json.fields.Add (SESSION_REFFERER_KEY, session_refferer);
				json.fields.Add (SEX_KEY, sex);
				json.fields.Add (TYPE_KEY, type);
				json.fields.Add (TUTORIALS_COMPLETE_KEY, tutorials_complete);
				// Seasons are keyed by index string and null slots are skipped. For example,
				// seasons {null, x} gives {"1": x's level object}.
				JsonObject.JSON levelsComplete = new JsonObject.JSON ();
				for (int i = 0; i < seasons.Length; i++) {
						if (seasons [i] != null) {
								levelsComplete.fields.Add (i.ToString (), seasons [i].ToJsonObject ());
						}
				}
				json.fields.Add (LEVELS_COMPLETE_KEY, levelsComplete);
				JsonObject.JSON unlockedLvl = new JsonObject.JSON ();
				// Only true flags are written, each as {"19": true}. For example, unlocked_levels
				// {false, true} gives {"1": {"19": true}}, which is the shape
				// Player.ReadFromJsonObject checks when reading.
				for (int i = 0; i < unlocked_levels.Length; i++) {
						if (unlocked_levels [i]) {
								JsonObject.JSON unlockedSeason = new JsonObject.JSON ();
								unlockedSeason.fields.Add ("19", true);
								unlockedLvl.fields.Add (i.ToString (), unlockedSeason);
						}
				}
				json.fields.Add (UNLOCKED_LEVELS_KEY, unlockedLvl);
		
        // Every element must be non-null, because IsEmpty is called on it directly. Empty bags are
        // left out, and the object is written under the "opened_bags_nerf" key.
        JsonObject.JSON opened_bags_json = new JsonObject.JSON();
				for (int i = 0; i < opened_bags.Length; i++) {
						if (!opened_bags [i].IsEmpty ()) {
								opened_bags_json.fields.Add (i.ToString (), opened_bags [i].ToJsonObject ());
						}
				}
				json.fields.Add (OPENED_BAGS_NERF_KEY, opened_bags_json);
				return json;
		}
}
