/*
 * Client-side models for server replies. SocialPlayerData parses a reply string and passes its
 * "data" object to Data, which fills Player. Player's ReadFromJsonObject reads scalar fields,
 * boosters, per-season level results, opened bags and unlocked seasons, where the nested objects
 * are keyed by stringified indices. FriendProgressRoot parses a reply whose "data" is an array of
 * friend entries, and BaseResponce reads only requestId and success. Models are filled in place,
 * so classes holding children (Data, Player, FriendData) create them in their constructors before
 * reading. Level and LevelsComplete can also write themselves to JSON, which the authentication
 * request uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServerDataModel
{
    /// <summary>
    /// Booster counts read from three integer fields; this class only supports reading.
    /// </summary>
    public class Boosters
    {
        public int pitchfork;
        public int plow;
        public int tornado;

        const string PITCHFORK_KEY = "pitchfork";
        const string PLOW_KEY = "plow";
        const string TORNADO_KEY = "tornado";

        public void ReadFromJsonObject(JsonObject.JSON jsonObject)
        {
            pitchfork = jsonObject.ToInt(PITCHFORK_KEY);
            plow = jsonObject.ToInt(PLOW_KEY);
            tornado = jsonObject.ToInt(TORNADO_KEY);
        }
    }

    /// <summary>
    /// Score and star count for one level. Both directions use the same two keys, so ToJsonObject
    /// output can be read back by ReadFromJsonObject.
    /// </summary>
    public class Level
    {
        public int score;
        public int stars;

        const string SCORE_KEY = "score";
        const string STARS_KEY = "stars";

        public void ReadFromJsonObject(JsonObject.JSON jsonObject)
        {
            score = jsonObject.ToInt(SCORE_KEY);
            stars = jsonObject.ToInt(STARS_KEY);
        }

        public JsonObject.JSON ToJsonObject()
        {
            return new JsonObject.JSON {fields = {{SCORE_KEY, score}, {STARS_KEY, stars}}};
        }
    }

    /// <summary>
    /// Results for one season in fixed level slots, where a null slot means no record for that
    /// level.
    /// </summary>
    public class LevelsComplete
    {
        //колличество уровней == 20
        public Level[] levels;

        /// <summary>
        /// Twenty slots, so reading accepts only level keys "0" to "19"; any higher keys in the
        /// JSON are ignored.
        /// </summary>
        public LevelsComplete()
        {
            levels = new Level[20];
        }

        /// <summary>
        /// Fills only the slots whose index string is present as a key. For example,
        /// {"0":{...},"5":{...}} creates levels[0] and levels[5], and every other slot keeps
        /// whatever it held before.
        /// </summary>
        public void ReadFromJsonObject(JsonObject.JSON jsonObject)
        {
            for (int i = 0; i < levels.Length; i++)
            {
                string levelIndex = i.ToString();
                if (jsonObject.fields.ContainsKey(levelIndex))
                {
                    levels[i] = new Level();
                    levels[i].ReadFromJsonObject(jsonObject.ToJSON(levelIndex));
                }
            }
        }

        /// <summary>
        /// Writes non-null slots under their index strings, so a sparse array round-trips through
        /// ReadFromJsonObject with the same gaps.
        /// </summary>
        public JsonObject.JSON ToJsonObject()
        {
            JsonObject.JSON json = new JsonObject.JSON();

            for (int i = 0; i < levels.Length; i++)
            {
                if (levels[i] != null)
                {
                    json.fields.Add(i.ToString(), levels[i].ToJsonObject());
                }
            }

            return json;
        }
    }

    /// <summary>
    /// Lists of request ids by kind. Player stores a fresh instance whose lists stay null, and does
    /// not read these from JSON.
    /// </summary>
    public class Requests
    {
        public List<string> get_life;
        public List<string> you_stuck;
        public List<string> you_lost;
    }

    /// <summary>
    /// Response lists by kind; Player stores a fresh instance with null lists and does not parse
    /// them.
    /// </summary>
    public class Responses
    {
        public List<object> get_coins;
        public List<object> get_life;
    }

    /// <summary>
    /// Has no members; Player stores a new instance on each read.
    /// </summary>
    public class Posts
    {
    }

    public class Packages
    {
    }

    /// <summary>
    /// Player state from the sync reply. JSON keys match field names except that neverPlayedBefore
    /// comes from "firstEnterMobile" and opened_bags from "opened_bags_nerf".
    /// </summary>
    public class Player
    {
        public string _id;
        public string ppid;
        public string first_name;
        public string last_name;
        public int coins;
        public int lives;
        public int last_visit;
        public string type;
        public bool unlim_lives;
        public int unlim_lives_time_end;
        public bool quest_complete;
        public Boosters boosters;
        public LevelsComplete[] levels_complete;
        public int registration_date;
        public int lives_last_use;
        public int level_last_end;
        public Requests requests;
        public Responses responses;
        public Posts posts;
        public int stock_moves;
        public string[] friends;
        public int current_season;
        public int current_level;
        public string current_level_section;
        public bool current_level_isBonus;
        public int sex;
        public int age;
        public int transactions;
        public object primal_refferer;
        public int sessions_today;
        public int total_sessions;
        public string last_referral;
        public string first_referral;
        public object session_refferer;
        public Packages packages;
        public int weekly;
        public int app_version;
        public string enviroment;
        public bool[] unlocked_levels;
        public ServerDataModel.OpenedBags[] opened_bags;
        public bool neverPlayedBefore;
        private const string _ID_KEY = "_id";
        private const string PPID_KEY = "ppid";
        private const string FIRST_NAME_KEY = "first_name";
        private const string LAST_NAME_KEY = "last_name";
        private const string COINS_KEY = "coins";
        private const string LIVES_KEY = "lives";
        private const string LAST_VISIT_KEY = "last_visit";
        private const string TUTORIALS_COMPLETE_KEY = "tutorials_complete";
        private const string TYPE_KEY = "type";
        private const string UNLIM_LIVES_KEY = "unlim_lives";
        private const string UNLIM_LIVES_TIME_END_KEY = "unlim_lives_time_end";
        private const string QUEST_COMPLETE_KEY = "quest_complete";
        private const string BOOSTERS_KEY = "boosters";
        private const string LEVELS_COMPLETE = "levels_complete";
        private const string REGISTRATION_DATE_KEY = "registration_date";
        private const string LIVES_LAST_USE_KEY = "lives_last_use";
        private const string LEVEL_LAST_END_KEY = "level_last_end";
        private const string REQUESTS_KEY = "requests";
        private const string RESPONSES_KEY = "responses";
        private const string POSTS_KEY = "posts";
        private const string STOCK_MOVES_KEY = "stock_moves";
        private const string CURRENT_SEASON_KEY = "current_season";
        private const string CURRENT_LEVEL_KEY = "current_level";
        private const string CURRENT_LEVEL_SECTION_KEY = "current_level_section";
        private const string CURRENT_LEVEL_ISBONUS_KEY = "current_level_isBonus";
        private const string SEX_KEY = "sex";
        private const string AGE_KEY = "age";
        private const string TRANSACTIONS_KEY = "transactions";
        private const string PRIMAL_REFFERER_KEY = "primal_refferer";
        private const string SESSIONS_TODAY_KEY = "sessions_today";
        private const string TOTAL_SESSIONS_KEY = "total_sessions";
        private const string LAST_REFERRAL_KEY = "last_referral";
        private const string FIRST_REFERRAL_KEY = "first_referral";
        private const string SESSION_REFFERER_KEY = "session_refferer";
        private const string PACKAGES_KEY = "packages";
        private const string FRIENDS_KEY = "friends";
        private const string APP_VERSION_KEY = "app_version";
        private const string WEEKLY_KEY = "weekly";
        private const string ENVIROMENT_KEY = "enviroment";
        private const string UNLOCKED_LEVELS_KEY = "unlocked_levels";
        private const string OPENED_BAGS_KEY = "opened_bags";
        private const string OPENED_BAGS_NERF_KEY = "opened_bags_nerf";
        private const string NEVER_PLAYED_BEFORE = "firstEnterMobile";

        /// <summary>
        /// Arrays are pre-sized to 167 season slots. During reading, levels_complete and
        /// opened_bags keep null where the JSON has no entry, and unlocked_levels can grow past
        /// 167. Boosters is created here because ReadFromJsonObject fills it in place.
        /// </summary>
        public Player()
        {
            boosters = new Boosters();
            levels_complete = new LevelsComplete[167];
            unlocked_levels = new bool[167];
            opened_bags = new ServerDataModel.OpenedBags[167];
        }

        public void ReadFromJsonObject(JsonObject.JSON jsonObject)
        {
            _id = jsonObject.ToString(_ID_KEY);
            ppid = jsonObject.ToString(PPID_KEY);
            first_name = jsonObject.ToString(FIRST_NAME_KEY);
            last_name = jsonObject.ToString(LAST_NAME_KEY);
            coins = jsonObject.ToInt(COINS_KEY);
            lives = jsonObject.ToInt(LIVES_KEY);
            last_visit = jsonObject.ToInt(LAST_VISIT_KEY);
            type = jsonObject.ToString(TYPE_KEY);
            unlim_lives = jsonObject.ToBoolean(UNLIM_LIVES_KEY);
            unlim_lives_time_end = jsonObject.ToInt(UNLIM_LIVES_TIME_END_KEY);
            quest_complete = jsonObject.ToBoolean(QUEST_COMPLETE_KEY);
            neverPlayedBefore = jsonObject.ToBoolean(NEVER_PLAYED_BEFORE);

            // Logs whether the key is present alongside the parsed value.
            UnityEngine.Debug.Log("UserNeverPlayed readind sync data exists:" + jsonObject.fields.ContainsKey(NEVER_PLAYED_BEFORE));
            UnityEngine.Debug.Log("UserNeverPlayed readind sync data:" + neverPlayedBefore);

            boosters.ReadFromJsonObject(jsonObject.ToJSON(BOOSTERS_KEY));

            // Seasons are read only for indices 0 to 166. For example, key "3" fills
            // levels_complete[3], while key "200" is ignored.
            JsonObject.JSON levCompleteJson = jsonObject.ToJSON(LEVELS_COMPLETE);

            for (int i = 0; i < levels_complete.Length; i++)
            {
                string seasonIndex = i.ToString();
                if (levCompleteJson.fields.ContainsKey(seasonIndex))
                {
                    levels_complete[i] = new LevelsComplete();
                    levels_complete[i].ReadFromJsonObject(levCompleteJson.ToJSON(seasonIndex));
                }
            }

            // Opened bags are read from "opened_bags_nerf", the key AuthenticationMessageParams
            // writes, within the same 167-slot bound.
            JsonObject.JSON opened_bags_nerf_json = jsonObject.ToJSON(OPENED_BAGS_NERF_KEY);
            for (int i = 0; i < opened_bags.Length; i++)
            {
                string seasonIndex = i.ToString();
                if (opened_bags_nerf_json.fields.ContainsKey(seasonIndex))
                {
                    opened_bags[i] = new ServerDataModel.OpenedBags();
                    opened_bags[i].ReadFromJson(opened_bags_nerf_json.ToJSON(seasonIndex));
                }
            }

            registration_date = jsonObject.ToInt(REGISTRATION_DATE_KEY);
            lives_last_use = jsonObject.ToInt(LIVES_LAST_USE_KEY);
            level_last_end = jsonObject.ToInt(LEVEL_LAST_END_KEY);

            // These containers and the two referrer objects below are fresh placeholders; their
            // JSON keys are not parsed.
            requests = new Requests();
            responses = new Responses();

            posts = new Posts();

            stock_moves = jsonObject.ToInt(STOCK_MOVES_KEY);
            friends = jsonObject.ToArray<string>(FRIENDS_KEY);
            current_season = jsonObject.ToInt(CURRENT_SEASON_KEY);
            current_level = jsonObject.ToInt(CURRENT_LEVEL_KEY);
            current_level_section = jsonObject.ToString(CURRENT_LEVEL_SECTION_KEY);
            current_level_isBonus = jsonObject.ToBoolean(CURRENT_LEVEL_ISBONUS_KEY);
            sex = jsonObject.ToInt(SEX_KEY);
            age = jsonObject.ToInt(AGE_KEY);
            transactions = jsonObject.ToInt(TRANSACTIONS_KEY);
            primal_refferer = new object();
            sessions_today = jsonObject.ToInt(SESSIONS_TODAY_KEY);
            total_sessions = jsonObject.ToInt(TOTAL_SESSIONS_KEY);
            last_referral = jsonObject.ToString(LAST_REFERRAL_KEY);
            first_referral = jsonObject.ToString(FIRST_REFERRAL_KEY);
            session_refferer = new object();
            packages = new Packages();
            app_version = jsonObject.ToInt(APP_VERSION_KEY);
            enviroment = jsonObject.ToString(ENVIROMENT_KEY);

            // Each entry of the form "N": {"19": true} marks season N unlocked. Non-numeric keys
            // are skipped. Each numeric entry's value must be a JSON object, since it is cast
            // directly.
            JsonObject.JSON unlocksJson = jsonObject.ToJSON(UNLOCKED_LEVELS_KEY);
            foreach (var entry in unlocksJson.fields)
            {
                int seasonIndex = 0;
                if (int.TryParse(entry.Key, out seasonIndex))
                {
                    JsonObject.JSON seasonJson = (JsonObject.JSON)entry.Value;
                    if (seasonJson.fields.ContainsKey("19") && seasonJson.ToBoolean("19"))
                    {
                        // Grows the array when the index is past its end. For example, key "170"
                        // on a 167-slot array creates 171 slots and copies the first 167 values.
                        if (seasonIndex >= unlocked_levels.Length)
                        {
                            bool[] oldUnlockedLevels = unlocked_levels;
                            unlocked_levels = new bool[seasonIndex + 1];
                            Array.Copy(oldUnlockedLevels, unlocked_levels, oldUnlockedLevels.Length);
                        }

                        // Flags are only ever set to true here and never cleared, so reading twice
                        // keeps earlier unlocks.
                        unlocked_levels[seasonIndex] = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Contents of the reply's "data" object: the sync flag, the player and friends' latest levels.
    /// </summary>
    public class Data
    {
        public Player player;
        public FriendsLastLevel[] friends_last_levels;
        public bool sync_success;
        private const string PLAYER_KEY = "player";
        private const string SYNC_SUCCESS_KEY = "sync_success";
        private const string FRIENDS_LAST_LEVELS_KEY = "friends_last_levels";

        /// <summary>
        /// Player is created up front because ReadFromJsonObject fills it in place;
        /// friends_last_levels starts empty rather than null.
        /// </summary>
        public Data()
        {
            player = new Player();
            friends_last_levels = new FriendsLastLevel[0];
        }

        public void ReadFromJsonObject(JsonObject.JSON jsonObject)
        {
            sync_success = jsonObject.ToBoolean(SYNC_SUCCESS_KEY);
            player.ReadFromJsonObject(jsonObject.ToJSON(PLAYER_KEY));

            // The array is rebuilt on each read to the length of the JSON array, so earlier
            // entries are dropped.
            JsonObject.JSON[] friendsLastLevels = jsonObject.ToArray<JsonObject.JSON>(FRIENDS_LAST_LEVELS_KEY);
            friends_last_levels = new FriendsLastLevel[friendsLastLevels.Length];

            for (int i = 0; i < friendsLastLevels.Length; i++)
            {
                friends_last_levels[i] = new FriendsLastLevel();
                friends_last_levels[i].ReadFromJsonObject(friendsLastLevels[i]);
            }
        }
    }

    /// <summary>
    /// Top-level parsed reply for the player sync request.
    /// </summary>
    public class SocialPlayerData
    {
        public bool success;
        public Data data;
        public int requestId;
        public int serverTimer;
        private const string SUCCESS_KEY = "success";
        private const string DATA_KEY = "data";
        private const string REQUESTID_KEY = "requestId";
        private const string SERVERTIMER_KEY = "serverTimer";

        public SocialPlayerData()
        {
            data = new Data();
        }

        /// <summary>
        /// Parses the raw string, delegates the nested "data" object to Data, then reads requestId
        /// and serverTimer from the top level.
        /// </summary>
        public void ReadFromJson(string jsonString)
        {
            JsonObject.JSON json = new JsonObject.JSON(jsonString);
            success = json.ToBoolean(SUCCESS_KEY);
            data.ReadFromJsonObject(json.ToJSON(DATA_KEY));
            requestId = json.ToInt(REQUESTID_KEY);
            serverTimer = json.ToInt(SERVERTIMER_KEY);
        }

        public bool UserNeverPlayed()
        {
            UnityEngine.Debug.Log("UserNeverPlayed to SW: " + data.player.neverPlayedBefore);
            return data.player.neverPlayedBefore;
        }

        /// <summary>
        /// Builds a UserData with one new PlayerData.Season per levels_complete slot (167 by
        /// default), so UserData.Seasons must have at least that many slots.
        /// </summary>
        public UserData GetUserData()
        {
            UserData tmpUserData = new UserData();
            int seasonsLenght = data.player.levels_complete.Length;
            for (int i = 0; i < seasonsLenght; i++)
            {
                tmpUserData.Seasons[i] = new PlayerData.Season();
            }

            return tmpUserData;
        }
    }

    /// <summary>
    /// One friend's latest level result, read from an entry of friends_last_levels.
    /// </summary>
    public class FriendsLastLevel
    {
        public bool isLost;
        public bool isStuck;
        public int level;
        public string ppid;
        public int score;
        public int season;
        public int stars;
        private const string ISLOST_KEY = "isLost";
        private const string ISSTUCK_KEY = "isStuck";
        private const string LEVEL_KEY = "level";
        private const string PPID_KEY = "ppid";
        private const string SCORE_KEY = "score";
        private const string SEASON_KEY = "season";
        private const string STARS_KEY = "stars";

        public void ReadFromJsonObject(JsonObject.JSON jsonObject)
        {
            isLost = jsonObject.ToBoolean(ISLOST_KEY);
            isStuck = jsonObject.ToBoolean(ISSTUCK_KEY);
            level = jsonObject.ToInt(LEVEL_KEY);
            ppid = jsonObject.ToString(PPID_KEY);
            score = jsonObject.ToInt(SCORE_KEY);
            season = jsonObject.ToInt(SEASON_KEY);
            stars = jsonObject.ToInt(STARS_KEY);
        }
    }

    /// <summary>
    /// Score, stars, time and moves a friend reached on a level; read-only.
    /// </summary>
    public class FriendLevelData
    {
        public int score;
        public int stars;
        public int time;
        public int moves;
        private const string SCORE_KEY = "score";
        private const string STARS_KEY = "stars";
        private const string TIME_KEY = "time";
        private const string MOVES_KEY = "moves";

        public void ReadFromJson(JsonObject.JSON jsonObject)
        {
            score = jsonObject.ToInt(SCORE_KEY);
            stars = jsonObject.ToInt(STARS_KEY);
            time = jsonObject.ToInt(TIME_KEY);
            moves = jsonObject.ToInt(MOVES_KEY);
        }
    }

    /// <summary>
    /// One friend entry: a ppid plus the level data nested under "data", which is filled in place.
    /// </summary>
    public class FriendData
    {
        public string ppid;
        public FriendLevelData data;
        private const string DATA_KEY = "data";
        private const string PPID_KEY = "ppid";

        public FriendData()
        {
            data = new FriendLevelData();
        }

        public void ReadFromJsonObject(JsonObject.JSON jsonObject)
        {
            ppid = jsonObject.ToString(PPID_KEY);
            data.ReadFromJson(jsonObject.ToJSON(DATA_KEY));
        }
    }

    /// <summary>
    /// Reply to a friends progress request, where "data" is an array of friend entries rather than
    /// an object.
    /// </summary>
    public class FriendProgressRoot
    {
        public bool success;
        public FriendData[] friendData;
        public int requestId;
        public int serverTimer;
        private const string SUCCESS_KEY = "success";
        private const string FRIENDDATA_KEY = "data";
        private const string REQUESTID_KEY = "requestId";
        private const string SERVERTIMER_KEY = "serverTimer";

        public void ReadFromJson(string jsonString)
        {
            JsonObject.JSON json = new JsonObject.JSON(jsonString);
            success = json.ToBoolean(SUCCESS_KEY);
            requestId = json.ToInt(REQUESTID_KEY);
            serverTimer = json.ToInt(SERVERTIMER_KEY);

            // The friendData array is rebuilt to match the JSON array's length on each read.
            JsonObject.JSON[] jsonObjects = json.ToArray<JsonObject.JSON>(FRIENDDATA_KEY);
            friendData = new FriendData[jsonObjects.Length];
            for (int i = 0; i < friendData.Length; i++)
            {
                friendData[i] = new FriendData();
                friendData[i].ReadFromJsonObject(jsonObjects[i]);
            }
        }
    }

    /// <summary>
    /// Minimal reply model that reads only requestId and success from the top level.
    /// </summary>
    public class BaseResponce
    {
        public int requestId;
        public bool success;

        public void ReadFromJson(string json)
        {
            JsonObject.JSON responseJson = new JsonObject.JSON(json);
            requestId = responseJson.ToInt("requestId");
            success = responseJson.ToBoolean("success");
        }
    }
}
