/*
 * Holds the player's social-feature state in static fields. Init loads a ViralData from
 * PlayerPrefsSaver, and every method that changes it writes it straight back. Quest-friend flags,
 * the friend count and tractor invites live only in memory. Lives and steps request times are
 * stored as formatted local-time strings and compared against a 24-hour cooldown. Init must run
 * before any member that touches _data, or those members throw NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Data.Seasons;
using UnityEngine;

public class ViralController
{
    public const string MERMAID_HELPER = "mermaid";
    /// <summary>
    /// Set by ReportStepsRequestSended and blocks steps requests while true. No member in this file
    /// sets it back to false.
    /// </summary>
    public static bool playerAskedMovesInCurrentGame = false;
    
    /// <summary>
    /// These quest values are kept in memory only and are never written to ViralData.
    /// </summary>
    private static int _questFriendsCount = 0;
    private static bool _questFriends = false;

    private static ViralDataModel.ViralData _data;
    /// <summary>
    /// Null until ResetTractorInvites or SetTractorInvites runs. Adding before that throws
    /// NullReferenceException.
    /// </summary>
    private static List<string> _tractorInvites;
    
    public static void Init()
    {
        _data = PlayerPrefsSaver.ReadViralData();
    }

    public static void ResetTractorInvites()
    {
        _tractorInvites = new List<string>();
    }
    
    public static void AddTractorInvitesAddID( string inviteId )
    {
        _tractorInvites.Add(inviteId);
    }
    
    public static void SetTractorInvites( List<string> tractorInvites )
    {
        _tractorInvites = new List<string>();
        // The caller's list itself is kept, not a copy, so later changes through either reference
        // are shared.
        _tractorInvites = tractorInvites;
    }

    public static List<string> GetTractorInvites()
    {
        return _tractorInvites;
    }

    public static void RefreshDataAfterUnpause()
    {
    }

    public static void MergeWithOldData(DataMerger merger, OldDataModel.RootObject oldData)
    {
        // The merger fills _data from the old model, and the result is saved at once.
        merger.MergeOldDataWithViralData(oldData, _data);
        PlayerPrefsSaver.WriteViralData(_data);
    }

    public static void ReportCountFriendsInGame(int count)
    {
        _questFriendsCount = count;
    }
    
    public static void ReportClearCountFriends()
    {
        _questFriendsCount = 0;
        
    }

    public static void Report3FriendsInGame()
    {
        _questFriends = true;
    }

    public static void ReportClearFriends()
    {
        _questFriends = false;
    }

    public static void ReportQuestRewardToken()
    {
        _data.QuestCompleted = true;
        PlayerPrefsSaver.WriteViralData(_data);
    }

    public static ViralDataModel.ViralQuestData CheckViralQuest()
    {
        var viralModelData = new ViralDataModel.ViralQuestData();
        viralModelData.Friends = _questFriends;
        viralModelData.FriendsCount = _questFriendsCount;

        // LevelsCount becomes the index of the first level in season 0 without a positive score.
        // For example, with levels 0 to 3 scored and level 4 not, it is 4. If all ten are scored,
        // the loop never breaks and LevelsCount stays 0.
        for (int i = 0; i < 10; i++)
        {
            if(UserDataHolder.GetScoreForLevel(0, i) <= 0)
            {
                viralModelData.LevelsCount = i;
                break;
            }
        }
        
        // Levels depends only on level 9 having a positive score.
        viralModelData.Levels = UserDataHolder.GetScoreForLevel(0, 9) > 0;
        viralModelData.AlreadyCompleted = _data.QuestCompleted;
        return viralModelData;
    }
    
    
    public static void ReportLiveRequestSended()
    {
        // Local time in the pattern "yyyy.MM.dd HH:mm:ss". IsCanSendLiveRequest reads it back with
        // the same pattern in the same culture, whose time separator need not be a colon.
        _data.LivesRequest = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss");
        PlayerPrefsSaver.WriteViralData(_data);
    }
    
    public static void ReportStepsRequestSended()
    {
        playerAskedMovesInCurrentGame = true;
        
        // The count rises on every call, but the cooldown time is written only from the third call
        // on. Calls one and two leave StepsRequest unchanged. Call three and each later call stamp
        // the current time.
        _data.StepsRequestCount++;

        if (_data.StepsRequestCount >= 3)
        {
            _data.StepsRequest = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss");
        }
        
        PlayerPrefsSaver.WriteViralData(_data);
    }
    public static bool IsCanSendLiveRequest()
    {
        if (!String.IsNullOrEmpty(_data.LivesRequest))
        {
            // ParseExact throws FormatException if the stored text does not match the pattern in
            // the current culture.
            DateTime requestTime = DateTime.ParseExact(_data.LivesRequest, "yyyy.MM.dd HH:mm:ss", CultureInfo.CurrentCulture);
            var hoursPassed = (DateTime.Now - requestTime).TotalHours;
            // The cooldown is strictly more than 24 hours. A request at 10:00 is still blocked at
            // exactly 10:00 the next day.
            if (hoursPassed > 24)
            {
                return true;
            }
            return false;
        }
        return true;
    }
    
    public static bool IsCanSendStepsRequest()
    {
        // A stamp less than 24 hours old always blocks. With no stamp or an expired one, the
        // session flag decides.
        if (!String.IsNullOrEmpty(_data.StepsRequest))
        {
            DateTime requestTime = DateTime.ParseExact(_data.StepsRequest, "yyyy.MM.dd HH:mm:ss", CultureInfo.CurrentCulture);
            var hoursPassed = (DateTime.Now - requestTime).TotalHours;
            if (hoursPassed > 24)
            {
                // it is ok to send steps request, but if you have tried to send it in current game -> you can not send again
                if(playerAskedMovesInCurrentGame == true)
                    return false;
                
                return true;
            }
            return false;
        }
        
        // it is ok to send steps request, but if you have tried to send it in current game -> you can not send again
        if(playerAskedMovesInCurrentGame == true)
            return false;
        
        return true;
    }
    
    public static string GetFirendHelper( int season )
    {
        // Season must be non-negative. An index past the array returns an empty string.
        if (season < _data.FriendHelperData.Length)
        {
            return _data.FriendHelperData[season];
        }

        return string.Empty;
    }
    
    public static void SetFriendHelper( int season, string id )
    {
        if (season < _data.FriendHelperData.Length)
        {
            _data.FriendHelperData[season] = id;
        }
        // The data is saved even when the season is out of range and nothing changed.
        PlayerPrefsSaver.WriteViralData( _data );
    }
    
    public static void SelectHelperFriends(List<SocialProfile> friendsList)
    {
        foreach (SocialProfile friend in friendsList)
        {
            bool isFriendAlreadySelected = false;
            // Slot 0 is skipped in both the search and the fill, so the mermaid helper there is
            // never replaced or matched.
            for (int i = 1; i < _data.FriendHelperData.Length; i++)
            {
                if (_data.FriendHelperData[i] == friend.Uid)
                {
                    isFriendAlreadySelected = true;
                    break;
                }
            }
            if (isFriendAlreadySelected == false)
            {
                // Each new friend takes the first null or empty slot from index 1 on. When every
                // slot is full, the friend is dropped. A uid repeated in friendsList is found on
                // its second pass and not added again.
                for ( int i=1; i < _data.FriendHelperData.Length; i++ )
                {
                    if (string.IsNullOrEmpty(_data.FriendHelperData[i]))
                    {
                        _data.FriendHelperData[i] = friend.Uid;
                        break;
                    }
                }
            }
        }
        PlayerPrefsSaver.WriteViralData( _data );
    }

    public static void ClearFriendHelper()
    {
        // The size must match the 167 used by ViralData's constructor and ReadFromJson; slot 0
        // gets the mermaid helper back, as there.
        _data.FriendHelperData = new string[167];
        _data.FriendHelperData[0] = MERMAID_HELPER;
        PlayerPrefsSaver.WriteViralData( _data );
    }
    
    public static bool IsAppRatePressed()
    {
        return _data.IsAppRatePressed;
    }

    public static void ReportAppRatePressed()
    {
        _data.IsAppRatePressed = true;
        PlayerPrefsSaver.WriteViralData(_data);
    }
}

namespace ViralDataModel
{
    /// <summary>
    /// Persisted form of the social-feature state, written and read as a JSON string through
    /// ToJsonString and ReadFromJson.
    /// </summary>
    public class ViralData
    {
        #region KEYS
        private const string QUEST_COMPLETED_KEY = "quest_completed";
        private const string FRIEND_REQUESTS_KEY = "friend_requests";
        private const string FRIEND_REQUEST_TIME_KEY = "request_time";
        private const string FRIEND_HELPER = "friend_helper";
        private const string APP_RATE_PRESSED = "app_rate_pressed";
        
        private const string LIVES_REQUEST = "lives_request_time";
        private const string STEPS_REQUEST = "steps_request_time";
        private const string STEPS_REQUEST_COUNT = "steps_request_count";
        
        #endregion
        
        public bool QuestCompleted;
        public List<ViralDataModel.FriendRequestData> FriendsRequests;
        public string FriendRequestTime;
        public string[] FriendHelperData;
        
        public bool IsAppRatePressed;

        public string LivesRequest;

        public string StepsRequest;
        public int StepsRequestCount;

        public ViralData()
        {
            FriendsRequests = new List<FriendRequestData>();
            // Every instance starts with 167 helper slots, slot 0 holding the mermaid helper and
            // the rest null.
            FriendHelperData = new string[167];
            FriendHelperData[0] = ViralController.MERMAID_HELPER;
        }
        
        public string ToJsonString()
        {
            JsonObject.JSON json = new JsonObject.JSON();
            json.fields.Add(QUEST_COMPLETED_KEY, QuestCompleted);
            
            JsonObject.JSON[] friendRequestsJson = new JsonObject.JSON[FriendsRequests.Count];
            for (int i = 0; i < friendRequestsJson.Length; i++)
            {
                // Each request is serialized on its own and parsed back into a JSON object, so the
                // array holds objects rather than strings.
                friendRequestsJson[i] = new JsonObject.JSON(FriendsRequests[i].ToJsonString());
            }
            json.fields.Add(FRIEND_REQUESTS_KEY, friendRequestsJson);
            json.fields.Add(FRIEND_REQUEST_TIME_KEY, FriendRequestTime);
            json.fields.Add(FRIEND_HELPER, FriendHelperData);
            json.fields.Add(APP_RATE_PRESSED, IsAppRatePressed);
            json.fields.Add(LIVES_REQUEST, LivesRequest);
            json.fields.Add(STEPS_REQUEST, StepsRequest);
            json.fields.Add(STEPS_REQUEST_COUNT, StepsRequestCount);
            return json.serialized;
        }


        public void ReadFromJson(string json)
        {
            JsonObject.JSON root = new JsonObject.JSON(json);
            QuestCompleted = root.ToBoolean(QUEST_COMPLETED_KEY);
            JsonObject.JSON[] friendRequestsJson = root.ToArray<JsonObject.JSON>(FRIEND_REQUESTS_KEY);
            FriendsRequests = new List<FriendRequestData>();
            for (int i = 0; i < friendRequestsJson.Length; i++)
            {
                FriendRequestData friendRequest = new FriendRequestData();
                friendRequest.ReadFromJsonObject(friendRequestsJson[i]);
                FriendsRequests.Add(friendRequest);
            }
            FriendRequestTime = root.ToString(FRIEND_REQUEST_TIME_KEY);
            // With the key absent, the constructor's default array stays. A shorter saved array is
            // copied over the start of the 167 slots, and the remaining slots keep their defaults.
            // For example, 10 saved entries fill slots 0 to 9 and leave 10 to 166 null. An array
            // of 167 or more entries replaces the default outright.
            if( root.fields.ContainsKey(FRIEND_HELPER) )
            {
                string[] friendHelperData = root.ToArray<string>(FRIEND_HELPER);
                if ( friendHelperData.Length < 167 )
                {
                    System.Array.Copy(friendHelperData, FriendHelperData, friendHelperData.Length);
                }
                else
                {
                    FriendHelperData = friendHelperData;
                }
            }
            IsAppRatePressed = root.ToBoolean( APP_RATE_PRESSED );

            LivesRequest = root.ToString(LIVES_REQUEST);
            StepsRequest = root.ToString(STEPS_REQUEST);
            StepsRequestCount = root.ToInt(STEPS_REQUEST_COUNT);
        }
    }
    
    /// <summary>
    /// One friend request: an id and a last-time string, serialized with the two keys below.
    /// </summary>
    public class FriendRequestData
    {
        public string Id;
        public string LastTime;
        /// <summary>
        /// Same time format that ViralController writes and parses for request times.
        /// </summary>
        public const string TIME_PATTERN = "yyyy.MM.dd HH:mm:ss";

        private const string ID_KEY = "Id";
        private const string LASTTIME_KEY = "LastTime";

        public void ReadFromJsonObject(JsonObject.JSON jsonObject)
        {
            Id = jsonObject.ToString(ID_KEY);
            LastTime = jsonObject.ToString(LASTTIME_KEY);
        }

        public string ToJsonString()
        {
            JsonObject.JSON json = new JsonObject.JSON();
            json.fields.Add(ID_KEY, Id);
            json.fields.Add(LASTTIME_KEY, LastTime);
            return json.serialized;
        }
    }

    /// <summary>
    /// Snapshot built by CheckViralQuest, combining in-memory friend flags, season 0 level progress
    /// and the saved completion flag.
    /// </summary>
    public class ViralQuestData
    {
        public bool Friends;
        public bool Levels;

        public bool AlreadyCompleted;
        
        public int FriendsCount;
        public int LevelsCount;
    }
}
