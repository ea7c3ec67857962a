/*
 * Drives the game's social-network side: logging in to Facebook, OK or VK through Integration,
 * loading the in-app and invitable friend lists, syncing the player with the game server over
 * SocketWorker, and then posting, inviting, sending requests and fetching friends' scores. A login
 * runs as a chain of callbacks: Login or StartSyncroinzation, then LoginIEnumerator,
 * OnGetAppFriendsFinished, OnGetInvFriendsFinished, RefreshData, OnSocketAuthMessageSended and
 * OnRefreshDataFinihed, with any failing step handing off to OnQueryFailed. The friend lists, the
 * stored SocialData and the per-process busy flags are shared by all of these and saved through
 * SocialDataSaver and PlayerPrefsSaver. Init must run first, because it creates every collection
 * the other methods read. The last methods send sales, payment-group and server-time requests over
 * the same socket.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Derives from MonoBehaviour because the login chain and the post-login monitor run through
/// StartCoroutine, which needs a live component.
/// </summary>
public class SocialWorker : MonoBehaviour
{
    /// <summary>
    /// Raised after every GetFriendsScore reply, connection failures included; in that case
    /// Friends, Season and Level keep FriendsLevelScore's defaults.
    /// </summary>
    public event Action<FriendsLevelScore> OnFriendScoreRecieved;
    /// <summary>
    /// Raised only by the PostWall overload that takes no callback, with true when the response
    /// code is 10.
    /// </summary>
    public event Action<bool, PostWallData> OnPostFinished;
    /// <summary>
    /// Raised at the end of every login chain, background sync or not: with true from
    /// OnRefreshDataFinihed and with false from OnQueryFailed.
    /// </summary>
    public event Action<bool> OnSyncFinished;
    /// <summary>
    /// Fires together with OnSyncFinished and with the same value, for user logins and background
    /// syncs alike.
    /// </summary>
    public event Action<bool> OnLoginFinished;
    /// <summary>
    /// Raised by Request(InviteData), with true when the request returned code 10.
    /// </summary>
    public event Action<bool, InviteData> OnFriendsRequestFinished;
    /// <summary>
    /// Raised by the parameterless Logout once Integration's logout callback has cleared the local
    /// state.
    /// </summary>
    public event Action<bool> OnLogoutFinished;
    /// <summary>
    /// Raised by Invite(InviteData), with true when Integration returned code 10.
    /// </summary>
    public event Action<bool, InviteData> OnFriendsInviteFinished;
    /// <summary>
    /// Raised with true when a process flag is set and with false when it is cleared; IsReady reads
    /// the same flags.
    /// </summary>
    public event Action<bool, SocialProccesType> OnSocialProccessChanged;

    /// <summary>
    /// Initialised in Init before Integration and SocketWorker.
    /// </summary>
    public OdnoklassnikiSDKHelper odnoklassnikiSDKHelper;
    [HideInInspector]
    public SocialNetworkType LastNetwork;

    /// <summary>
    /// Set on responses this class builds itself when the device is offline.
    /// </summary>
    public const int CODE_NO_INTERNET = -99;
    /// <summary>
    /// Set on responses built here when the auth window closes with no network chosen, and used in
    /// place of -13 when a login returns that code.
    /// </summary>
    public const int CODE_USER_CANCEL = -101;

    /// <summary>
    /// Stored login state read through PlayerPrefsSaver. Type is the current network and becomes
    /// None after a logout. UserId and PrevType survive a logout, which DetectUserChangeType and
    /// NeverLoginedBefore depend on.
    /// </summary>
    private SocialData _socialData;
    /// <summary>
    /// Friends who play the game. The in-app friends call fills it, and it is used for the server
    /// sync, for matching scores and for app requests.
    /// </summary>
    private List<SocialProfile> _appFriends;
    /// <summary>
    /// Per-friend progress built by MergeFriendsProgress from the server's last levels, limited to
    /// friends found in _appFriends.
    /// </summary>
    private List<FriendProgress> _friendsProgress;
    /// <summary>
    /// Friends who can be invited; during login, fetched entries that match an in-app friend are
    /// dropped before this list is updated.
    /// </summary>
    private List<SocialProfile> _invitableFriends;
    /// <summary>
    /// Cached friend scores indexed [season, level]; its size comes from SocialDataSaver and bounds
    /// every read and write.
    /// </summary>
    private FriendsLevelScore[,] _friendsScores;

    /// <summary>
    /// Set from the server's auth reply and true until a reply arrives, so NeverLoginedBefore
    /// depends on the sync having answered.
    /// </summary>
    private bool _userNeverPlayed = true;
    /// <summary>
    /// Per-network maps from a friend's uid to the time of the last invite. Init creates them
    /// empty, and they are used to move recently invited friends to the end of lists.
    /// </summary>
    private Dictionary<string, DateTime> friendsLastInviteTimeFB;
    private Dictionary<string, DateTime> friendsLastInviteTimeVK;
    private Dictionary<string, DateTime> friendsLastInviteTimeOK;

    private SocialProfile _userProfile;

    /// <summary>
    /// Passed to UserDataHolder both when the auth message is prepared and when the server's reply
    /// is applied.
    /// </summary>
    private SyncHelper _syncHelper;

    /// <summary>
    /// True from the start of a background sync until SyncroinizationFinishedCallback runs; while
    /// it is set, new syncs and friend-score requests are skipped.
    /// </summary>
    private bool _isSyncronizationStarted;

    private SocialDataSaver _socialDataSaver;

    //bool для каждого типа
    private bool[] _isProcessContinue;

    /// <summary>
    /// Carries every exchange with the server: the auth sync, friend scores, sales, server time and
    /// payment group.
    /// </summary>
    public SocketWorker SocketWorker;

    private AuthWindowDocking _myParrentReason;
    private PostWallData _postWallData;

    /// <summary>
    /// Must run once before any other member, because it builds the dictionaries and lists and
    /// loads the saved state. The three friend lists are first created empty and then replaced by
    /// the out values from SocialDataSaver, so they end up holding whatever was saved.
    /// </summary>
    public void Init()
    {
        
        odnoklassnikiSDKHelper.InitAtStartOK();

        Integration.Init();

        SocketWorker.Init();

        friendsLastInviteTimeFB = new Dictionary<string, DateTime>();
        friendsLastInviteTimeVK = new Dictionary<string, DateTime>();
        friendsLastInviteTimeOK = new Dictionary<string, DateTime>();

        _socialData = PlayerPrefsSaver.ReadSocialData();

        _appFriends = new List<SocialProfile>();
        _friendsProgress = new List<FriendProgress>();
        _invitableFriends = new List<SocialProfile>();

        // Login and StartSyncroinzation set the same label again before each login.
        WebViewObject.ExitButtonLabel = LangManager.GetText(LangElement.ButtonLabelClose);

        _syncHelper = new SyncHelper();

        _socialDataSaver = new SocialDataSaver();
        _socialDataSaver.ReadData();

        // Overwrites the three lists just created with the saved ones.
        _socialDataSaver.GetSocialData(out _friendsProgress, out _appFriends, out _invitableFriends);
        _friendsScores = _socialDataSaver.GetFriendsScore();

        // One flag for each SocialProccesType name. ReportRequestStarted indexes the array by the
        // enum's int value, so the values must run from zero with no gaps.
        int numProccesTypes = Enum.GetNames(typeof(SocialProccesType)).Length;
        _isProcessContinue = new bool[numProccesTypes];

        _userProfile = _socialDataSaver.GetUserProfile();
    }

    /// <summary>
    /// Maps UserDataHolder.loginReason to the screen name sent with auth analytics; any reason
    /// without a case reports "other".
    /// </summary>
    public string GetAuthDockingString()
    {
        switch (UserDataHolder.loginReason)
        {
            case AuthWindowDocking.AppStart: 
                return "click play game";
            case AuthWindowDocking.PlayWithFriends:
                return "play with friends";
            case AuthWindowDocking.GetAttempts:
                return "get attempts";
            case AuthWindowDocking.GetMoves:
                return "get moves";
            case AuthWindowDocking.JoinFriendsFromMap:
                return "join friends from map";
            case AuthWindowDocking.ViralQuest:
                return "viral quest";
            case AuthWindowDocking.StartGame:
                return "start game";
            case AuthWindowDocking.WinGame:
                return "win game";
            case AuthWindowDocking.WinGameButton:
                return "win game button";
            case AuthWindowDocking.TreasureWindow:
                return "treasure window";
            case AuthWindowDocking.ItemFound:
                return "item found";
            case AuthWindowDocking.Paywall:
                return "season unlock";
            case AuthWindowDocking.Other:
                return "other";
            case AuthWindowDocking.TutorialAppTask:
                return "tutorial app task";
            default:
                return "other";
        }
    }
    /// <summary>
    /// Classifies the login reason as "motivation", "no motivation" or "standart" for the analytics
    /// text3 field. WinGameButton and Paywall have no case here, so they fall to the default
    /// "standart".
    /// </summary>
    public string GetAuthWindowType()
    {
        switch (UserDataHolder.loginReason)
        {
            case AuthWindowDocking.AppStart:
                return "standart";
            case AuthWindowDocking.PlayWithFriends:
                return "no motivation";
            case AuthWindowDocking.GetAttempts:
                return "motivation";
            case AuthWindowDocking.GetMoves:
                return "motivation";
            case AuthWindowDocking.JoinFriendsFromMap:
                return "no motivation";
            case AuthWindowDocking.ViralQuest:
                return "standart";
            case AuthWindowDocking.StartGame:
                return "standart";
            case AuthWindowDocking.WinGame:
                return "standart";
            case AuthWindowDocking.TreasureWindow:
                return "standart";
            case AuthWindowDocking.ItemFound:
                return "standart";
            case AuthWindowDocking.Other:
                return "standart";
            case AuthWindowDocking.TutorialAppTask:
                return "motivation";
            default:
                return "standart";
        }
    }


    /// <summary>
    /// Sends the auth-openform event. Login calls it only when no network is stored yet, and None
    /// sends nothing.
    /// </summary>
    private void SendStartLoginEvent(SocialNetworkType type)
    {
        if (type == SocialNetworkType.None)
            return;

        var _event = new AnalyticsEvent();
        _event.event_name = "auth-openform";
        _event.event_category = "system";
        _event.screen = GetAuthDockingString();
        _event.text3 = GetAuthWindowType();
        _event.event_id = "10.19";
        _event.value6 = 0;
        switch (type)
        {
            case SocialNetworkType.Facebook:
                _event.event_label = "fb";
                break;
            case SocialNetworkType.OK:
                _event.event_label = "ok";
                break;
            case SocialNetworkType.VK:
                _event.event_label = "vk";
                break;
            default:
                break;
        }
        AppController.GetInstance().AnalyticsSender.SendEvent(_event);
    }

    /// <summary>
    /// Sends auth-fail with the response text as its label; a null or empty text sends nothing, so
    /// a failure without text is not reported.
    /// </summary>
    private void SendLoginFailEvent(string text)
    {
        if (string.IsNullOrEmpty(text))
            return;


        var _event = new AnalyticsEvent();
        _event.event_name = "auth-fail";
        _event.event_category = "system";
        _event.event_label = text;
        _event.screen = GetAuthDockingString();
        _event.text3 = GetAuthWindowType();
        _event.event_id = "10.20";
        _event.value6 = 0;

        AppController.GetInstance().AnalyticsSender.SendEvent(_event);
    }

    /// <summary>
    /// Reports a login stage under the event name the caller gives. The label is the prefix of the
    /// network stored in _socialData, so the event is dropped while no network is stored, for
    /// example on a first login before OnRefreshDataFinihed writes the new SocialData.
    /// </summary>
    private void SendLoginStateFinished(string state, bool server, string eventId)
    {
        var _event = new AnalyticsEvent();
        _event.event_name = state;
        _event.event_category = "system";
        _event.event_label = AppController.GetInstance().SocialWorker.GetCurrentSocialPrefix();
        if (_event.event_label == string.Empty)
            return;

        _event.event_id = eventId;
        // A stage reached after the game server replied reports the screen "appserver" instead of
        // the auth-window fields.
        if (server)
        {
            _event.screen = "appserver";
        }
        else
        {
            _event.screen = GetAuthDockingString();
            _event.text3 = GetAuthWindowType();
        }
        // Friend counts use _friendsProgress, not _appFriends, so in-app friends that have no
        // progress from the server are not counted.
        _event.user_friends_app = _friendsProgress.Count;
        _event.user_friends_invitable = _invitableFriends.Count;
        _event.value6 = 0;
        _event.user_friends_total = _friendsProgress.Count + _invitableFriends.Count;

        if (_userProfile != null && !string.IsNullOrEmpty(_userProfile.Uid))
            _event.uid = _userProfile.Uid;

        AppController.GetInstance().AnalyticsSender.SendEvent(_event);
    }

    /// <summary>
    /// Starts a login the user asked for. The callback is wrapped first, so every outcome, the
    /// offline one included, passes through ShowLoginResult's windows before it reaches the caller.
    /// Switching to a different network first calls Logout, which raises OnLogoutFinished when
    /// Integration answers. The Login process flag raised here is cleared by OnRefreshDataFinihed
    /// or OnQueryFailed.
    /// </summary>
    public void Login(SocialNetworkType type, Action<LoginResponse> callback)
    {
        callback = ShowLoginResult(type, callback);

        if (GetCurrentType() != type)
        {
            if (GetCurrentType() != SocialNetworkType.None)
            {
                Logout();
            }
        }

        ReportRequestStarted(SocialProccesType.Login);

       

        WebViewObject.ExitButtonLabel = LangManager.GetText(LangElement.ButtonLabelClose);

        if (IsInternet())
        {
            // Only a first-time login, with no network stored, reports auth-openform.
            if (!WasLoginedBefore())
                SendStartLoginEvent(type);
          
            Integration.Login(new LoginOptions() { SocialNetwork = type },
            (LoginResponse response) =>
            {
                OnNetworkLoginFinished(response, callback,false);
            });
        }
        else
        {
            // Offline, the login fails at once with CODE_NO_INTERNET; ShowLoginResult then opens
            // AuthFailWindow, since that code is neither the cancel code nor -13.
            LoginResponse response = new LoginResponse();
            response.Text = "No internet";
            response.Code = CODE_NO_INTERNET;
            OnQueryFailed(callback, response,false);
        }
    }

    /// <summary>
    /// A login the user started ends in a window: AuthSucessWindow (with the first login's reward)
    /// or AuthFailWindow, whose retry logs in again. A cancel shows nothing.
    /// </summary>
    private Action<LoginResponse> ShowLoginResult(SocialNetworkType type, Action<LoginResponse> callback)
    {
        return delegate (LoginResponse response)
        {
            // Code 10 is treated as success throughout this class.
            if (response.Code == 10)
            {
                new GameObject("AuthSucessWindow").AddComponent<AuthSucessWindow>().Init(response.IsTakeReward);
            }
            else if (response.Code != CODE_USER_CANCEL && response.Code != -13)
            {
                // The retry passes the caller's unwrapped callback, so the new Login wraps it only
                // once and the windows are not shown twice.
                new GameObject("AuthFailWindow").AddComponent<AuthFailWindow>().Init(type, delegate { Login(type, callback); }, null);
            }
            // The caller is notified in every case, after any window has been created.
            callback(response);
        };
    }

    /// <summary>
    /// Runs a background login to the network stored in _socialData. It shows no result windows and
    /// sends no stage or failure analytics, because sync is true along the whole chain. It raises
    /// the same Login process flag as Login.
    /// </summary>
    public void StartSyncroinzation()
    {
        WebViewObject.ExitButtonLabel = LangManager.GetText(LangElement.ButtonLabelClose);

        ReportRequestStarted(SocialProccesType.Login);

        if (IsInternet())
        {
            // A second call while a sync is in flight leaves it to run and report its end. The
            // flag is reset when the finishing callback runs.
            if (!_isSyncronizationStarted)
            {
                _isSyncronizationStarted = true;
                // GetPrevNetworkType returns _socialData.Type, which is None after a logout.
                Integration.Login(new LoginOptions() { SocialNetwork = GetPrevNetworkType() },
                (LoginResponse response) =>
                {
                    Action<LoginResponse> callback = SyncroinizationFinishedCallback;
                    OnNetworkLoginFinished(response, callback, true);
                });
            }
        }
        else
        {
            // Offline path: the flag is not set here, and the finish callback only clears it
            // again.
            LoginResponse response = new LoginResponse();
            response.Code = CODE_NO_INTERNET;
            Action<LoginResponse> callback = SyncroinizationFinishedCallback;
            OnQueryFailed(callback, response, true);
        }
    }

    /// <summary>
    /// Takes a BaseResponse but is stored above as an Action&lt;LoginResponse&gt;; C# allows this
    /// because a LoginResponse is passed where a BaseResponse is expected.
    /// </summary>
    private void SyncroinizationFinishedCallback(BaseResponse response)
    {
        _isSyncronizationStarted = false;
    }

    /// <summary>
    /// Opens the auth window for the given reason. The reason goes into UserDataHolder.loginReason
    /// first, so the analytics helpers above read it. The login callback is empty, so the result
    /// reaches the caller only through the windows and the events.
    /// </summary>
    public void LoginAnyPlace( AuthWindowDocking parrentReason)
    {
        UserDataHolder.loginReason = parrentReason;
        var authWindow = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Auth) as AuthWindow;

        authWindow.Init( delegate (SocialNetworkType result)
        {
            // None means the window closed without a choice, and nothing else happens.
            if (result != SocialNetworkType.None)
                Login(result, EmptyLoginCallback);
            
        }, parrentReason, OnLoginDialogueEndsCallback);
    }

    /// <summary>
    /// After user closed login dialogue window.
    /// </summary>
    private void OnLoginDialogueEndsCallback()
    {

    }

    private void EmptyLoginCallback(LoginResponse response)
    {

    }

    private void OnNetworkLoginFinished(LoginResponse loginResponse, Action<LoginResponse> callback,bool sync)
    {
        // Hands the rest of the chain to a coroutine so that it can wait frames.
        StartCoroutine(LoginIEnumerator(loginResponse, callback, sync));
    }

    private IEnumerator LoginIEnumerator(LoginResponse loginResponse, Action<LoginResponse> callback, bool sync)
    {
        // Frees unused assets and waits one more frame before the chain goes on.
        yield return Resources.UnloadUnusedAssets();
        yield return null;
        // Connectivity is checked again after the waits; losing it turns the response into a
        // CODE_NO_INTERNET failure even if Integration reported success.
        if (IsInternet())
        {
            // On success the in-app friends are fetched first; the invitable list is fetched only
            // once that call succeeds.
            if (loginResponse.Code == 10)
            {
                var appOptions = new GetFriendsOptions();

                appOptions.InApp = true;
                GetFriends(appOptions,
                delegate (FriendsListResponse inAppFriends)
                {
                    OnGetAppFriendsFinished(inAppFriends, callback, loginResponse, sync);
                });
            }
            else
            {
                OnQueryFailed(callback, loginResponse, sync);
            }
        }
        else
        {
            loginResponse.Code = CODE_NO_INTERNET;
            OnQueryFailed(callback, loginResponse, sync);
        }
    }

    /// <summary>
    /// First friends step. On code 10 it updates _appFriends and asks for the invitable list. Any
    /// other code is copied onto loginResponse, with "frnd:" put before the text, and the chain
    /// fails.
    /// </summary>
    private void OnGetAppFriendsFinished(FriendsListResponse friendsListResponse, Action<LoginResponse> callback, LoginResponse loginResponse, bool sync)
    {
        if (IsInternet())
        {
            if (friendsListResponse.Code == 10)
            {
                if (!sync)
                    SendLoginStateFinished("get-friends-in-app", false, "10.21");

                // Facebook replaces the list with the fetched one; the other networks only add
                // uids that are not yet present, so friends saved earlier stay. Example: stored A
                // and B with fetched B and C gives A, B and C.
                if (loginResponse.Type == SocialNetworkType.Facebook)
                {
                    
                    Debug.Log("OnGetAppFriendsFinished start");
                    _appFriends = friendsListResponse.FriendsList;
                    foreach (var friend in friendsListResponse.FriendsList)
                    {
                        Debug.Log("OnGetAppFriendsFinished: "+ friend.Uid);
                    }
                }
                else
                {
                    foreach (var friend in friendsListResponse.FriendsList)
                    {
                        bool isHaveFriend = false;
                        // One linear scan for each fetched friend, so the merge costs fetched
                        // times stored comparisons.
                        foreach (var currFriend in _appFriends)
                        {
                            if (friend.Uid == currFriend.Uid)
                            {
                                isHaveFriend = true;
                                break;
                            }
                        }

                        if (!isHaveFriend)
                        {
                            _appFriends.Add(friend);
                        }
                    }
                }

                var options = new GetFriendsOptions();
                options.InApp = false;

                GetFriends(options,
                    delegate (FriendsListResponse invitableFriendsListResponce)
                    {
                        OnGetInvFriendsFinished(invitableFriendsListResponce, callback, loginResponse, sync);
                    });
            }
            else
            {
                loginResponse.Code = friendsListResponse.Code;
                loginResponse.Text = "frnd:" + friendsListResponse.Text;
                OnQueryFailed(callback, loginResponse, sync);
            }
        }
        else
        {
            loginResponse.Code = CODE_NO_INTERNET;
            OnQueryFailed(callback, loginResponse, sync);
        }
    }

    /// <summary>
    /// Second friends step. It drops in-app friends from the fetched invitable list, updates
    /// _invitableFriends, then starts the server sync with RefreshData. A failing code is copied
    /// onto loginResponse, with "inv:" put before the text.
    /// </summary>
    private void OnGetInvFriendsFinished(FriendsListResponse invFriendsRespond, Action<LoginResponse> callback, LoginResponse loginResponse, bool sync)
    {                           
        if (IsInternet())
        { 
            Debug.Log("START OnGetInvFriendsFinished");
            if (invFriendsRespond.Code == 10)
            {
                Debug.Log("Code success OnGetInvFriendsFinished");
                if (!sync)
                    SendLoginStateFinished("get-all-friends", false, "10.22");

                // Drops fetched entries whose uid matches an in-app friend before the list is
                // stored, so the same person is not offered as both.
                foreach (var inAppFriend in _appFriends)
                {
                    for (int i = 0; i < invFriendsRespond.FriendsList.Count; i++)
                    {
                        if (inAppFriend.Uid == invFriendsRespond.FriendsList[i].Uid)
                        {
                            invFriendsRespond.FriendsList.Remove(invFriendsRespond.FriendsList[i]);
                        }
                    }
                }

                // Same replace-or-merge rule as for in-app friends: Facebook replaces the list,
                // and the other networks add new uids.
                if (loginResponse.Type == SocialNetworkType.Facebook)
                {
                    _invitableFriends = invFriendsRespond.FriendsList;
                }
                else
                {
                    Debug.Log("not FB OnGetInvFriendsFinished");
                    foreach (var invFriend in invFriendsRespond.FriendsList)
                    {
                        bool isHaveFriend = false;
                        foreach (var curFriend in _invitableFriends)
                        {
                            if (curFriend.Uid == invFriend.Uid)
                            {
                                isHaveFriend = true;
                                break;
                            }
                        }

                        if (!isHaveFriend)
                        {
                            _invitableFriends.Add(invFriend);
                        }
                    }
                }

                Debug.Log("Refresh Data OnGetInvFriendsFinished");
                // The lambda keeps loginResponse, callback and sync so that the last step can
                // finish the chain.
                RefreshData(loginResponse,
                (bool dataRefreshed) => { OnRefreshDataFinihed(dataRefreshed, loginResponse, callback, sync); });


                

            }
            else
            {
                loginResponse.Code = invFriendsRespond.Code;
                loginResponse.Text = "inv:" + invFriendsRespond.Text;
                OnQueryFailed(callback, loginResponse, sync);
            }
        }
        else
        {
            loginResponse.Code = CODE_NO_INTERNET;
            OnQueryFailed(callback, loginResponse, sync);
        }
    }

    /// <summary>
    /// Last step. The profile from Integration is saved whether or not the server sync worked. On
    /// success it decides the first-login reward, writes a new SocialData for the network just
    /// logged in, saves the friend lists, reports friend counts, clears the Login flag, raises
    /// OnLoginFinished and OnSyncFinished with true, and only then calls the callback.
    /// </summary>
    private void OnRefreshDataFinihed(bool dataRefreshed, LoginResponse loginResponse, Action<LoginResponse> callback, bool sync)
    {
        _userProfile = Integration.GetUserProfile();
        _socialDataSaver.SaveUserProfile(_userProfile);

        if (dataRefreshed)
        {
            Debug.Log("UserNeverPlayed checking!");
            // Must run before _socialData is replaced below, because the new SocialData holds the
            // UserId, which would make NeverLoginedBefore false. The reward needs both an empty
            // stored UserId and a server reply saying the user never played.
            if (NeverLoginedBefore())
            {
                UserDataHolder.OnSucessLoginedFirstTime();
                // ShowLoginResult passes this flag to AuthSucessWindow.
                loginResponse.IsTakeReward = true;
            }

            if (!sync)
            {
                SendLoginStateFinished("get-user-data", true, "10.23");
            }

            // A fresh object, so any field not set here goes back to its default; Type and
            // PrevType both become the new network.
            _socialData = new SocialData();
            _socialData.UserId = loginResponse.UserId;
            _socialData.Type = loginResponse.Type;
            _socialData.PrevType = loginResponse.Type;
            _socialData.AccessToken = loginResponse.AccessToken;
            UserDataHolder.ChosenNetwork = loginResponse.Type;
            UserDataHolder.WriteUserData();

            _socialDataSaver.SaveSocialData(_friendsProgress, _appFriends, _invitableFriends);

            if (_appFriends.Count >= 0)
            {
                StartCoroutine(ViralTractorMonitor(_appFriends));
                ViralController.ReportCountFriendsInGame(_appFriends.Count);
                UserDataHolder.TryGiveGoogleAchievementForFriendsOnline(_appFriends.Count);
            }

            if (_appFriends.Count >= 3)
            {
                ViralController.Report3FriendsInGame();
            }

            AppController.GetInstance().AnalyticsSender.AddSocialData(_userProfile, _friendsProgress.Count, _invitableFriends.Count);

            // Saving here is what makes WasLoginedBefore and GetCurrentType report the new network
            // on later runs.
            PlayerPrefsSaver.WriteSocialData(_socialData);

            ReportRequestFinished(SocialProccesType.Login);

            if (OnLoginFinished != null)
                OnLoginFinished(true);

            if (OnSyncFinished != null)
                OnSyncFinished(true);

            callback(loginResponse);
        }
        else
        {
            // The server sync failed: the code becomes -11 and "sync:" is put before the existing
            // text.
            loginResponse.Code = -11;
            loginResponse.Text = "sync:" + loginResponse.Text;
            OnQueryFailed(callback, loginResponse, sync);
        }
    }

    /// <summary>
    /// Shared failure exit for every login step. If Integration still holds a session but no
    /// network was stored before, the session is logged out first and the callback runs once the
    /// logout finishes; otherwise the callback runs at once. The failure analytics (for user logins
    /// only), both finish events with false and the clearing of the Login flag then run without
    /// waiting for that logout.
    /// </summary>
    private void OnQueryFailed(Action<LoginResponse> callback, LoginResponse response, bool syncroinization)
    {
        if (Integration.IsLogined())
        {
            // With a network already stored, the session is kept, so a failed background sync does
            // not log the player out.
            if (!WasLoginedBefore())
            {
                Logout(delegate ()
                {
                    callback(response);
                });
            }
            else
            {
                callback(response);
            }
        }
        else
        {
            callback(response);
        }

        if(!syncroinization)
             SendLoginFailEvent(response.Text);
        if (OnSyncFinished != null)
            OnSyncFinished(false);

        if (OnLoginFinished != null)
            OnLoginFinished(false);

        ReportRequestFinished(SocialProccesType.Login);
    }

    /// <summary>
    /// Builds the server auth message and sends it through SocketWorker.Sync; the callback gets
    /// true only when OnSocketAuthMessageSended accepts the reply. The first and last names are
    /// sent empty. The friends array holds the uids in _appFriends at the moment of the call, so
    /// this must run after the in-app friends have been loaded.
    /// </summary>
    public void RefreshData(LoginResponse response, Action<bool> callback, bool testUser = false)
    {
        AuthenticationMessage serverMessage = new AuthenticationMessage();
        serverMessage.@params.first_name = string.Empty;
        serverMessage.@params.last_name = string.Empty;

        // Test path: a fixed type and ppid, with no friends array filled.
        if (testUser)
        {
            Debug.LogError("test user");
            serverMessage.@params.type = "fb_mobile";
            serverMessage.@params.ppid = "100000000000000";
        }
        else
        {
            switch (response.Type)
            {
                case SocialNetworkType.Facebook:
                    serverMessage.@params.type = "fb_mobile";
                    break;
                case SocialNetworkType.OK:
                    serverMessage.@params.type = "ok_mobile";
                    break;
                case SocialNetworkType.VK:
                    serverMessage.@params.type = "vk_mobile";
                    break;
                // A network other than the three leaves the type unset.
                default:
                    break;
            }

            serverMessage.@params.ppid = response.UserId;
            serverMessage.@params.friends = new string[_appFriends.Count];
            for (int i = 0; i < serverMessage.@params.friends.Length; i++)
            {
                serverMessage.@params.friends[i] = _appFriends[i].Uid;
            }
        }

        string curPlatform;
        // Any platform other than Android, iOS or WP8 is reported as "unknown", the editor
        // included.
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                curPlatform = "android";
                break;
            case RuntimePlatform.IPhonePlayer:
                curPlatform = "ios";
                break;
            case RuntimePlatform.WP8Player:
                curPlatform = "wp8";
                break;
            default:
                curPlatform = "unknown";
                break;
        }

        serverMessage.@params.mobile_platform = curPlatform;

        // UserDataHolder.PrepareMessage receives the message together with _syncHelper before
        // sending; the same helper is later passed to RefreshUserProgress with the reply.
        UserDataHolder.PrepareMessage(_syncHelper, serverMessage);

        SocketWorker.Sync(serverMessage,
            delegate (string result)
            {
                OnSocketAuthMessageSended(result, callback);
            });
    }

    /// <summary>
    /// Compares a login with the stored SocialData. With no stored UserId the result is
    /// FirstConnect. With the same UserId and a network still stored it is SameRefresh. With the
    /// same UserId after a logout (Type None) it is SameLogout when PrevType equals the new network
    /// or is None, and Another otherwise. A different UserId gives Another.
    /// </summary>
    private UserChangeType DetectUserChangeType(LoginResponse response)
    {
        UserChangeType type = UserChangeType.Another;

        if (string.IsNullOrEmpty(_socialData.UserId))
        {
            type = UserChangeType.FirstConnect;
        }
        else if (response.UserId == _socialData.UserId)
        {
            if (_socialData.Type != SocialNetworkType.None)
            {
                type = UserChangeType.SameRefresh;
            }
            else
            {
                if (_socialData.PrevType == response.Type)
                {
                    type = UserChangeType.SameLogout;
                }
                else if (_socialData.PrevType == SocialNetworkType.None)
                {
                    type = UserChangeType.SameLogout;
                }
                else
                {
                    type = UserChangeType.Another;
                }
            }
        }
        else
        {
            type = UserChangeType.Another;
        }

        return type;
    }


    /// <summary>
    /// Turns the socket reply into the bool passed to RefreshData's callback. "no connection",
    /// "timeout" and an empty reply give false. Any other reply is parsed, and _userNeverPlayed is
    /// updated even when the reply reports failure. True needs requestId &gt;= 0 and success; in
    /// that case friends' progress is merged before UserDataHolder applies the player's progress.
    /// </summary>
    private void OnSocketAuthMessageSended(string message, Action<bool> callback)
    {
        bool result = false;
        Debug.Log("OnSocketAuthMessageSended "+ message);
        switch (message)
        {
            case "no connection":
                break;
            case "timeout":
                break;

            default:
                if (!string.IsNullOrEmpty(message))
                {
                    ServerDataModel.SocialPlayerData data = new ServerDataModel.SocialPlayerData();
                    data.ReadFromJson(message);

                    _userNeverPlayed = data.UserNeverPlayed();
                    Debug.Log("UserNeverPlayed auth got data to SW: " + _userNeverPlayed);

                    if (data.requestId >= 0 && data.success)
                    {
                        // Runs before the callback, so OnRefreshDataFinihed saves the merged
                        // progress.
                        MergeFriendsProgress(data.data.friends_last_levels);

                        if (data != null)
                            UserDataHolder.RefreshUserProgress(_syncHelper, data);

                        result = true;
                    }
                }
                break;
        }
        callback(result);
    }

    /// <summary>
    /// Posts to the wall, logging in through the auth window first when there is no session. The
    /// PostWall process flag raised here is cleared on every exit, through OnPostWallFinished or
    /// PostWallLoginFinished. Offline, the callback runs first and then the no-internet window
    /// opens.
    /// </summary>
    public void PostWall(PostWallData post, Action<BaseResponse> callback)
    {
        ReportRequestStarted(SocialProccesType.PostWall);
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            if (Integration.IsLogined())
            {
                Integration.WallPost(post, delegate (BaseResponse responce)
                {
                    OnPostWallFinished(responce, callback);
                });
            }
            else
            {
                ChooseSocialNetwork(delegate (SocialNetworkType type)
                {
                    OnPostWallSocialNetworkChoosen(type, post, callback);
                });
            }
        }
        else
        {
            BaseResponse response = new BaseResponse();
            response.Code = CODE_NO_INTERNET;
            response.Text = "No internet";
            OnPostWallFinished(response, callback);
            ShowNoInternetMessage();
        }
    }

    /// <summary>
    /// Clears the PostWall flag before the callback runs; a null callback is allowed here.
    /// </summary>
    private void OnPostWallFinished(BaseResponse responce, Action<BaseResponse> callback)
    {
        ReportRequestFinished(SocialProccesType.PostWall);
        if (callback != null)
        {
            callback(responce);
        }
    }

    private void OnPostWallSocialNetworkChoosen(SocialNetworkType type, PostWallData post, Action<BaseResponse> callback)
    {
        // None from the auth window counts as a cancel and ends the post with CODE_USER_CANCEL.
        if (type == SocialNetworkType.None)
        {
            BaseResponse response = new BaseResponse();
            response.Text = "Cancel";
            response.Code = CODE_USER_CANCEL;
            OnPostWallFinished(response, callback);
            return;
        }

        // This Login goes through ShowLoginResult, so the user sees the login's success or failure
        // window before the post runs.
        Login(
            type,
            (LoginResponse loginResponse) =>
            {
                PostWallLoginFinished(loginResponse, post, callback);
            });
    }

    /// <summary>
    /// On code 10 the post runs and OnPostWallFinished clears the flag. Code -13 becomes
    /// CODE_USER_CANCEL, and any other code is passed on with its text.
    /// </summary>
    private void PostWallLoginFinished(LoginResponse loginResponse, PostWallData post, Action<BaseResponse> callback)
    {
        BaseResponse response = new BaseResponse();
        switch (loginResponse.Code)
        {
            case 10:
                Integration.WallPost(post, delegate (BaseResponse responce)
                {
                    OnPostWallFinished(responce, callback);
                });
                return;

            case -13:
                response.Text = "Cancel";
                response.Code = CODE_USER_CANCEL;
                break;

            default:
                response.Text = loginResponse.Text;
                response.Code = loginResponse.Code;
                break;
        }

        ReportRequestFinished(SocialProccesType.PostWall);
        callback(response);
    }

    /// <summary>
    /// Variant without a callback; its outcome reaches OnPostFinished.
    /// </summary>
    public void PostWall(PostWallData data)
    {
        PostWall(data,
            delegate (BaseResponse response)
            {
                FirePostFinishedEvent(response, data);
            });
    }

    /// <summary>
    /// The result goes to OnFriendsInviteFinished. The invite achievement call sits inside the
    /// subscriber check, so it runs only when a listener is attached.
    /// </summary>
    public void Invite(InviteData invite)
    {
        Invite(invite, delegate (BaseResponse result)
        {
            if (OnFriendsInviteFinished != null)
            {
                OnFriendsInviteFinished(result.Code == 10, invite);
                if (result.Code == 10)
                    UserDataHolder.GoogleAchievementsFriendsInvite(false);
            }
        });
    }

    /// <summary>
    /// Same shape as PostWall but without process flags: with a session it invites directly;
    /// otherwise the user picks a network, logs in, and then the invite is sent. Code -13 from the
    /// login maps to CODE_USER_CANCEL.
    /// </summary>
    private void Invite(InviteData invite, Action<BaseResponse> callback)
    {
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            if (Integration.IsLogined())
            {
                Integration.InviteFriends(invite, callback);
            }
            else
            {
                ChooseSocialNetwork(delegate (SocialNetworkType type)
                {
                    if (type == SocialNetworkType.None)
                    {
                        BaseResponse response = new BaseResponse();
                        response.Text = "Cancel";
                        response.Code = CODE_USER_CANCEL;
                        callback(response);
                        return;
                    }

                    Login(
                        type,
                        (LoginResponse loginResponse) =>
                        {
                            BaseResponse response = new BaseResponse();
                            switch (loginResponse.Code)
                            {
                                case 10:
                                    Integration.InviteFriends(invite, callback);
                                    return;

                                case -13:
                                    response.Text = "Cancel";
                                    response.Code = CODE_USER_CANCEL;
                                    break;

                                default:
                                    response.Text = loginResponse.Text;
                                    response.Code = loginResponse.Code;
                                    break;
                            }
                            callback(response);
                        });
                });
            }
        }
        else
        {
            BaseResponse baseResponse = new BaseResponse();
            baseResponse.Code = CODE_NO_INTERNET;
            baseResponse.Text = "No internet";
            callback(baseResponse);
            ShowNoInternetMessage();
        }
    }

    /// <summary>
    /// Sends an app request: an OK session uses AppRequestOK and any other uses AppRequest. After a
    /// login started here, the choice reads the newly stored network, because OnRefreshDataFinihed
    /// writes _socialData before the login callback runs.
    /// </summary>
    public void Request(InviteData data, Action<BaseResponse> callback)
    {
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            if (Integration.IsLogined())
            {
                if (GetCurrentType() == SocialNetworkType.OK)
                {
                    Integration.AppRequestOK(data, callback);
                }
                else
                {
                    Integration.AppRequest(data, callback);
                }
            }
            else
            {
                ChooseSocialNetwork(delegate (SocialNetworkType type)
                {
                    if (type == SocialNetworkType.None)
                    {
                        BaseResponse response = new BaseResponse();
                        response.Text = "Cancel";
                        response.Code = CODE_USER_CANCEL;
                        callback(response);
                        return;
                    }

                    Login(
                        type,
                        (LoginResponse loginResponce) =>
                        {
                            BaseResponse response = new BaseResponse();

                            switch (loginResponce.Code)
                            {
                                case 10:
                                    if (GetCurrentType() == SocialNetworkType.OK)
                                    {
                                        Integration.AppRequestOK(data, callback);
                                    }
                                    else
                                    {
                                        Integration.AppRequest(data, callback);
                                    }
                                    return;

                                case -13:
                                    response.Text = "Cancel";
                                    response.Code = CODE_USER_CANCEL;
                                    break;

                                default:
                                    response.Text = loginResponce.Text;
                                    response.Code = loginResponce.Code;
                                    break;
                            }
                            callback(response);
                        });
                });
            }
        }
        else
        {
            BaseResponse baseResponse = new BaseResponse();
            baseResponse.Code = CODE_NO_INTERNET;
            baseResponse.Text = "No internet";
            callback(baseResponse);
            ShowNoInternetMessage();
        }
    }

    /// <summary>
    /// Variant that reports through OnFriendsRequestFinished.
    /// </summary>
    public void Request(InviteData data)
    {
        Request(data, delegate (BaseResponse responce)
        {
            if (OnFriendsRequestFinished != null)
            {
                OnFriendsRequestFinished(responce.Code == 10, data);
            }
        });
    }

    /// <summary>
    /// Asks the friends who play for lives or moves (the title says which); sent runs once the
    /// request has gone out.
    /// </summary>
    public void RequestAppFriends(LangElement title, Action sent)
    {
        // Takes the uid of each in-app friend at call time; with no in-app friends the request is
        // built with an empty uid array.
        string[] uids = _appFriends.ConvertAll(friend => friend.Uid).ToArray();
        Request(new InviteData(LangManager.GetText(title), LangManager.GetText(LangElement.AppRequestText1), uids), delegate (BaseResponse response)
        {
            // sent runs only on code 10; failures and cancels are not reported to the caller.
            if (response.Code == 10)
            {
                sent();
            }
        });
    }

    /// <summary>
    /// Same login-on-demand pattern as Invite, returning the profile from Integration.
    /// </summary>
    public void GetUserProfile(GetProfileOptions options, Action<ProfileResponse> callback)
    {
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            if (Integration.IsLogined())
            {
                Integration.GetUserProfile(options, callback);
            }
            else
            {
                ChooseSocialNetwork(delegate (SocialNetworkType type)
                {
                    if (type == SocialNetworkType.None)
                    {
                        ProfileResponse response = new ProfileResponse();
                        response.Text = "Cancel";
                        response.Code = CODE_USER_CANCEL;
                        callback(response);
                        return;
                    }

                    Login(type,
                        (LoginResponse loginResponse) =>
                        {
                            ProfileResponse response = new ProfileResponse();
                            switch (loginResponse.Code)
                            {
                                case 10:
                                    Integration.GetUserProfile(options, callback);
                                    return;

                                case -13:
                                    response.Text = "Cancel";
                                    response.Code = CODE_USER_CANCEL;
                                    break;

                                default:
                                    response.Text = loginResponse.Text;
                                    response.Code = loginResponse.Code;
                                    break;
                            }
                            callback(response);
                        });
                });
            }
        }
        else
        {
            ProfileResponse profileResponse = new ProfileResponse();
            profileResponse.Code = CODE_NO_INTERNET;
            profileResponse.Text = "No internet";
            callback(profileResponse);
            ShowNoInternetMessage();
        }
    }

    /// <summary>
    /// Same login-on-demand pattern. LoginIEnumerator and OnGetAppFriendsFinished call this during
    /// login; if Integration reports no session at that point, the auth window opens from inside
    /// the chain.
    /// </summary>
    public void GetFriends(GetFriendsOptions options, Action<FriendsListResponse> callback)
    {
       

        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            if (Integration.IsLogined())
            {
                Integration.GetFriends(options, callback);
            }
            else
            {
                ChooseSocialNetwork(delegate (SocialNetworkType type)
                {
                    if (type == SocialNetworkType.None)
                    {
                        FriendsListResponse response = new FriendsListResponse();
                        response.Text = "Cancel";
                        response.Code = CODE_USER_CANCEL;
                        callback(response);
                        return;
                    }

                    Login(type,
                        (LoginResponse loginResponse) =>
                        {
                            FriendsListResponse response = new FriendsListResponse();
                            switch (loginResponse.Code)
                            {
                                case 10:
                                    Integration.GetFriends(options, callback);
                                    return;

                                // Here each failing branch calls the callback itself, because no
                                // shared call follows the switch.
                                case -13:
                                    response.Text = "Cancel";
                                    response.Code = CODE_USER_CANCEL;
                                    callback(response);
                                    break;

                                default:
                                    response.Text = loginResponse.Text;
                                    response.Code = loginResponse.Code;
                                    callback(response);
                                    break;
                            }
                        });
                });
            }
        }
        else
        {
            FriendsListResponse friendsListResponse = new FriendsListResponse();
            friendsListResponse.Code = CODE_NO_INTERNET;
            friendsListResponse.Text = "No internet";
            callback(friendsListResponse);
            ShowNoInternetMessage();
        }
    }

    /// <summary>
    /// Shows the auth window with reason Other. The callback gets the chosen network, or None,
    /// which every caller in this class treats as a cancel.
    /// </summary>
    public void ChooseSocialNetwork(Action<SocialNetworkType> callback)
    {
        var authWindow = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Auth) as AuthWindow;

        authWindow.Init(callback, AuthWindowDocking.Other, OnLoginDialogueEndsCallback);
    }

    public void ShowNoInternetMessage()
    {
        var infoWindow = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Info) as InfoWindow;
        infoWindow.Init(LangElement.NoInternetHeader, LangElement.NoInternetMessage);
    }

    /// <summary>
    /// True while a network is stored. Logout resets Type to None, so this turns false after a
    /// logout even though UserId stays.
    /// </summary>
    public bool WasLoginedBefore()
    {
        return _socialData.Type != SocialNetworkType.None;
    }

    /// <summary>
    /// True only when no UserId was ever stored and the server's last auth reply said the player
    /// never played.
    /// </summary>
    public bool NeverLoginedBefore()
    {
        return string.IsNullOrEmpty(_socialData.UserId) && _userNeverPlayed;
    }

    public SocialNetworkType GetPrevNetworkType()
    {
        return _socialData.Type;
    }

    /// <summary>
    /// Returns the cached score, or null when nothing is cached or the indices lie past the array.
    /// Only the upper bounds are checked, so season and level must not be negative.
    /// </summary>
    public FriendsLevelScore GetCachedFriendsScore(int season, int level)
    {
        if (_friendsScores == null)
        {
            return null;
        }

        if (season < _friendsScores.GetLength(0) && level < _friendsScores.GetLength(1))
        {
            return _friendsScores[season, level];
        }

        return null;
    }

    /// <summary>
    /// Requests the friend scores for one level. When logged out, offline or during a background
    /// sync it does nothing and raises no event. The reply arrives through OnFriendScoreRecieved.
    /// </summary>
    public void GetFriendsScore(int season, int level)
    {
        if (IsLogined() && Application.internetReachability != NetworkReachability.NotReachable && !_isSyncronizationStarted)
        {
            FriendsServerMessage message = new FriendsServerMessage();
            message.@params.level = level;
            message.@params.season = season;

            string messageJson = message.ToJsonString();

            SocketWorker.GetFriendScore(messageJson,
            delegate (string result)
                {
                    // The request object is captured so that the reply handler knows which season
                    // and level it answers.
                    OnGetFriendsScoreFinished(result, message);
                });
        }
    }

    /// <summary>
    /// Builds the score from the reply. It is stored in the cache and on disk only when the season
    /// and level fit the array, and OnFriendScoreRecieved is raised in every case.
    /// </summary>
    private void OnGetFriendsScoreFinished(string message, FriendsServerMessage serverMessage)
    {
        FriendsLevelScore result = new FriendsLevelScore();
        switch (message)
        {
            case "no connection":
                break;
            case "timeout":
                break;

            default:
                ServerDataModel.FriendProgressRoot data = new ServerDataModel.FriendProgressRoot();
                data.ReadFromJson(message);

                result.Friends = PrepareFriendScoreData(data);
                result.Season = serverMessage.@params.season;
                result.Level = serverMessage.@params.level;

                if (result.Season < _friendsScores.GetLength(0) && result.Level < _friendsScores.GetLength(1))
                {
                    Debug.Log("save friends score");
                    _friendsScores[result.Season, result.Level] = result;
                    _socialDataSaver.SaveFriendsScore(result);
                }
                break;
        }

        FireOnFriendScoreFinished(result);
    }

    /// <summary>
    /// Pairs each server entry with the app friend of the same uid and drops entries with no match.
    /// Example: entries for uids A and X with only A among app friends give one FriendProgress for
    /// A, with A's score.
    /// </summary>
    private List<FriendProgress> PrepareFriendScoreData(ServerDataModel.FriendProgressRoot serverData)
    {
        List<FriendProgress> list = new List<FriendProgress>();
        for (int i = 0; i < serverData.friendData.Length; i++)
        {
            for (int j = 0; j < _appFriends.Count; j++)
            {
                if (serverData.friendData[i].ppid == _appFriends[j].Uid)
                {
                    FriendProgress data = new FriendProgress();
                    data.profile = _appFriends[j];
                    data.Score = serverData.friendData[i].data.score;
                    list.Add(data);
                }
            }
        }

        return list;
    }

    private void FireOnFriendScoreFinished(FriendsLevelScore data)
    {
        if (OnFriendScoreRecieved != null)
        {
            OnFriendScoreRecieved(data);
        }
    }

    /// <summary>
    /// Rebuilds _friendsProgress from the server's last levels; an empty array leaves the old list
    /// untouched. Each entry matched to an app friend becomes one level number: season 2, level 5
    /// gives 20 × 2 + 5 + 1 = 46.
    /// </summary>
    private void MergeFriendsProgress(ServerDataModel.FriendsLastLevel[] remoteProgress)
    {
        if (remoteProgress.Length > 0)
        {
            _friendsProgress = new List<FriendProgress>();
        }

        for (int i = 0; i < remoteProgress.Length; i++)
        {
            for (int j = 0; j < _appFriends.Count; j++)
            {
                if (_appFriends[j].Uid == remoteProgress[i].ppid)
                {
                    FriendProgress data = new FriendProgress();
                    data.profile = _appFriends[j];
                    data.Level = 20 * remoteProgress[i].season + remoteProgress[i].level + 1;
                    _friendsProgress.Add(data);
                }
            }
        }
    }

    /// <summary>
    /// Returns the live list. MergeFriendsProgress may replace it with a new instance, so code
    /// holding the old reference stops seeing updates.
    /// </summary>
    public List<FriendProgress> GetFriendsProgress()
    {
        return _friendsProgress;
    }

    /// <summary>
    /// Returns up to 50 invitable friends. With 50 or fewer, the live list itself is returned. With
    /// more, it returns a copy of 50 consecutive friends from a random start: with 120 friends, len
    /// is 70, begin comes from Random.Range(0, 70), whose upper bound is excluded, and
    /// GetRange(begin, 50) copies them.
    /// </summary>
    public List<SocialProfile> Get50InvitableFriends()
    {
        if (_invitableFriends.Count <= 50)
        {
            return _invitableFriends;
        }

        else
        {
            List<SocialProfile> result = new List<SocialProfile>();

            int len = _invitableFriends.Count - 50;

            int begin = UnityEngine.Random.Range(0, len);

            result = _invitableFriends.GetRange(begin, 50);

            return result;
        }
    }

    public List<SocialProfile> GetInvitableFriends()
    {
        return _invitableFriends;
    }

    /// <summary>
    /// Same windowing as Get50InvitableFriends, applied to the in-app friends.
    /// </summary>
    public List<SocialProfile> Get50AppFriends()
    {
        if (_appFriends.Count <= 50)
        {
            return _appFriends;
        }

        else
        {
            List<SocialProfile> result = new List<SocialProfile>();

            int len = _appFriends.Count - 50;

            int begin = UnityEngine.Random.Range(0, len);

            result = _appFriends.GetRange(begin, 50);

            return result;
        }
    }

    /// <summary>
    /// Picks one invitable friend at random with equal chances; returns null when the list is null
    /// or empty.
    /// </summary>
    public SocialProfile GetRandomizedFriend()
    {
        if (_invitableFriends != null && _invitableFriends.Count > 0)
        {
            var index = UnityEngine.Random.Range(0, _invitableFriends.Count);
            return _invitableFriends[index];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Asks Integration for the live session, which can differ from the network stored in
    /// _socialData.
    /// </summary>
    public bool IsLogined()
    {
        return Integration.IsLogined();
    }

    public SocialNetworkType GetCurrentType()
    {
        return _socialData.Type;
    }

    public SocialProfile GetCurrentSocialProfile()
    {
        return _userProfile;
    }

    /// <summary>
    /// Logs out of the stored network through Integration, then clears the local state in the
    /// callback. Type becomes None and is saved, while UserId and PrevType are kept. The lists are
    /// cleared in place, so any references held elsewhere empty too. The profile is dropped, the
    /// socket is closed and the saved social data is wiped. The callback runs last.
    /// </summary>
    public void Logout(Action callback)
    {
        Integration.Logout(
            delegate (BaseResponse result)
            {
                _socialData.Type = SocialNetworkType.None;
                PlayerPrefsSaver.WriteSocialData(_socialData);

                ViralController.ClearFriendHelper();

                if (_invitableFriends != null)
                    _invitableFriends.Clear();
                if (_appFriends != null)
                    _appFriends.Clear();
                if (_friendsProgress != null)
                    _friendsProgress.Clear();

                _userProfile = null;
                SocketWorker.CloseConnection();
                ViralController.ReportClearFriends();
                ViralController.ReportClearCountFriends();

                _socialDataSaver.Clear();

                callback();
            },
            _socialData.Type);
    }

    /// <summary>
    /// Logout variant that reports through OnLogoutFinished.
    /// </summary>
    public void Logout()
    {
        Logout(
            delegate ()
            {
                if (OnLogoutFinished != null)
                    OnLogoutFinished(true);
            });
    }

    /// <summary>
    /// Code 10 maps to true; any other code, a cancel included, maps to false.
    /// </summary>
    public void FirePostFinishedEvent(BaseResponse response, PostWallData data)
    {
        if (OnPostFinished != null)
        {
            if (response.Code == 10)
                OnPostFinished(true, data);
            else
                OnPostFinished(false, data);
        }
    }

    public bool IsInternet()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    public bool IsSyncStarted()
    {
        return _isSyncronizationStarted;
    }

    /// <summary>
    /// True only with a live session on Facebook or VK, at least one in-app friend and a
    /// connection; an OK session always gives false here.
    /// </summary>
    public bool IsCanSendRequest()
    {
        return IsLogined()
            && (_socialData.Type == SocialNetworkType.Facebook || _socialData.Type == SocialNetworkType.VK)
            && _appFriends.Count > 0
            && Application.internetReachability != NetworkReachability.NotReachable;
    }

    /// <summary>
    /// The merger receives the live SocialData and may change it, and the result is saved at once.
    /// </summary>
    public void MergeWithOldData(DataMerger merger, OldDataModel.RootObject oldData)
    {
        merger.MergeOldDataWithSocialData(oldData, _socialData);
        PlayerPrefsSaver.WriteSocialData(_socialData);
    }

    /// <summary>
    /// Chooses the invite window by stored network: VK gets its own window, Facebook and OK get the
    /// shared InviteWindow with the given mode, and with no network nothing is shown.
    /// </summary>
    public void ShowInviteFriendsWindow(InviteWindowMode mode)
    {
        var socialWorker = AppController.GetInstance().SocialWorker;
        var windowsController = AppController.GetInstance().WindowsController;

        switch (socialWorker.GetCurrentType())
        {
            case SocialNetworkType.VK:
                windowsController.ShowWindow<VkInviteWindow>(WindowType.VkInvite);
                
                break;
            case SocialNetworkType.Facebook:
            case SocialNetworkType.OK:
                var appFriendsWindow = windowsController.ShowWindow<InviteWindow>(WindowType.InviteFriends);
                appFriendsWindow.Init(null, mode);
                break;
        }
    }

    /// <summary>
    /// True when no social process flag is set; a login or post in progress makes it false.
    /// </summary>
    public bool IsReady()
    {
        for (int i = 0; i < _isProcessContinue.Length; ++i)
        {
            if (_isProcessContinue[i])
                return false;
        }
        return true;
    }

    /// <summary>
    /// The flags are booleans, not counters: two overlapping logins share one flag, and the first
    /// to finish clears it.
    /// </summary>
    private void ReportRequestStarted(SocialProccesType type)
    {
        _isProcessContinue[(int)type] = true;
        if (OnSocialProccessChanged != null)
        {
            OnSocialProccessChanged(true, type);
        }
        Debug.Log("social-proccess-stated: " + type);
    }

    private void ReportRequestFinished(SocialProccesType type)
    {
        _isProcessContinue[(int)type] = false;
        if (OnSocialProccessChanged != null)
        {
            OnSocialProccessChanged(false, type);
        }
    }


    /// <returns>
    /// Returns the social prefix, the current social is in. If no logged - returns string.empty
    /// </returns>
    public string GetCurrentSocialPrefix()
    {
        switch (GetCurrentType())
        {
            case SocialNetworkType.Facebook:
                return "fb";
            case SocialNetworkType.OK:
                return "ok";
            case SocialNetworkType.VK:
                return "vk";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Stamps the current time on each uid for the given network.
    /// </summary>
    public void RefreshFriendsSortInfo(SocialNetworkType curNetwork, List<string> userIds)
    {
        foreach (string userId in userIds)
        {
            RefreshFriendsSortInfo(curNetwork, userId);
        }
    }

    /// <summary>
    /// Records the current time as the uid's last invite for the network. For a network outside the
    /// three, the update goes into a local dictionary that is then discarded.
    /// </summary>
    public void RefreshFriendsSortInfo(SocialNetworkType curNetwork, string userId)
    {
        Dictionary<string, DateTime> lastInviteTimes = new Dictionary<string, DateTime>();

        switch (curNetwork)
        {
            case SocialNetworkType.Facebook:
                lastInviteTimes = friendsLastInviteTimeFB;
                break;
            case SocialNetworkType.VK:
                lastInviteTimes = friendsLastInviteTimeVK;
                break;
            case SocialNetworkType.OK:
                lastInviteTimes = friendsLastInviteTimeOK;
                break;
        }

        if (lastInviteTimes.ContainsKey(userId))
        {
            lastInviteTimes[userId] = DateTime.Now;
        }
        else
        {
            lastInviteTimes.Add(userId, DateTime.Now);
        }


        switch (curNetwork)
        {
            case SocialNetworkType.Facebook:
                friendsLastInviteTimeFB = lastInviteTimes;
                break;
            case SocialNetworkType.VK:
                friendsLastInviteTimeVK = lastInviteTimes;
                break;
            case SocialNetworkType.OK:
                friendsLastInviteTimeOK = lastInviteTimes;
                break;
        }
    }

    /// <summary>
    /// Returns the list with friends invited in the last day moved to the end, each group keeping
    /// its order. Stamps a day old or older are first deleted from the network's map. Example:
    /// input A, B, C with B stamped an hour ago gives A, C, B. With an empty map, or a network
    /// outside the three, the input list itself is returned.
    /// </summary>
    public List<SocialProfile> SortFriendsByRecentInvites(SocialNetworkType curNetwork, List<SocialProfile> inputList)
    {
        List<SocialProfile> resultList = new List<SocialProfile>();
        List<SocialProfile> recentInviteFriendsList = new List<SocialProfile>();

        Dictionary<string, DateTime> lastInviteTimes = new Dictionary<string, DateTime>();

        switch (curNetwork)
        {
            case SocialNetworkType.Facebook:
                lastInviteTimes = friendsLastInviteTimeFB;
                break;
            case SocialNetworkType.VK:
                lastInviteTimes = friendsLastInviteTimeVK;
                break;
            case SocialNetworkType.OK:
                lastInviteTimes = friendsLastInviteTimeOK;
                break;
        }
        if (lastInviteTimes.Count == 0)
            return inputList;

        // Loops over a copy so that entries can be removed from the map during the loop.
        foreach (KeyValuePair<string, DateTime> item in new List<KeyValuePair<string, DateTime>>(lastInviteTimes))
        {
            // A TotalDays of 1 or more means the stamp is at least 24 hours old.
            if ((DateTime.Now - item.Value).TotalDays >= 1)
            {
                lastInviteTimes.Remove(item.Key);
            }
        }

        switch (curNetwork)
        {
            case SocialNetworkType.Facebook:
                friendsLastInviteTimeFB = lastInviteTimes;
                break;
            case SocialNetworkType.VK:
                friendsLastInviteTimeVK = lastInviteTimes;
                break;
            case SocialNetworkType.OK:
                friendsLastInviteTimeOK = lastInviteTimes;
                break;
        }

        foreach (SocialProfile profile in inputList)
        {
            if (lastInviteTimes.ContainsKey(profile.Uid))
            {
                recentInviteFriendsList.Add(profile);
            }
            else
            {
                resultList.Add(profile);
            }
        }


        foreach (SocialProfile profile in recentInviteFriendsList)
        {
            resultList.Add(profile);
        }


        return resultList;
    }

    /// <summary>
    /// Waits one frame and ends; OnRefreshDataFinihed starts it once per successful login.
    /// </summary>
    private IEnumerator ViralTractorMonitor(List<SocialProfile> socialProfiles)
	{
		yield return null;
	}

    /// <summary>
    /// Reports spent coins under a device key: the Android ID from the analytics id bridge on
    /// Android, and Unity's deviceUniqueIdentifier elsewhere.
    /// MobileGetSpentCoinsGroupMessageRequests is handed to SocketWorker as the follow-up action.
    /// Offline, nothing is sent.
    /// </summary>
    public void SendMobileSpentCoins(float sum)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return;
        }

        string payLogKeyString;
        if (Application.platform == RuntimePlatform.Android)
        {
            payLogKeyString = AppController.GetInstance().AnalyticsSender.IdBridge.GetAndroidID();
        }
        else
        {
            payLogKeyString = SystemInfo.deviceUniqueIdentifier;
        }

        MobileSpentCoinsMessage message = new MobileSpentCoinsMessage();
        message.@params.payLogKey = payLogKeyString;
        message.@params.spentСoins = sum;
        string messageJson = message.ToJsonString();

        SocketWorker.MobileSpentCoins(messageJson, MobileGetSpentCoinsGroupMessageRequests);
    }



    /// <summary>
    /// Asks the server for the player's payment group under the same device key; the reply goes to
    /// _RenewPlayerPaymentGroup.
    /// </summary>
    public void MobileGetSpentCoinsGroupMessageRequests()
    {
        if (SaleDataHolder.debugSales)
            Debug.Log("new sales: my PaymentGroup: " + SaleDataHolder.PlayerPaymentGroup);

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return;
        }

        string payLogKeyString;
        if (Application.platform == RuntimePlatform.Android)
            payLogKeyString = AppController.GetInstance().AnalyticsSender.IdBridge.GetAndroidID();
        else
            payLogKeyString = SystemInfo.deviceUniqueIdentifier;

        MobileGetSpentCoinsGroupMessage message = new MobileGetSpentCoinsGroupMessage();
        message.@params.payLogKey = payLogKeyString;
        string messageJson = message.ToJsonString();

        if (SaleDataHolder.debugSales)
            Debug.Log("new sales: requesting PaymentGroup from server");

        SocketWorker.MobileGetSpentCoinsGroupMessageRequests(messageJson, delegate (string result) { _RenewPlayerPaymentGroup(result); }
        );
    }

    /// <summary>
    /// Reads the reply by string offsets instead of parsing JSON. For the success field it skips
    /// the key plus two characters and takes four: in "success":true the offset lands on t and
    /// gives true. The group is the single character after "payGroup" and two more, so "payGroup":3
    /// gives 3; a character that is not a digit makes TryParse store 0. Any other success text
    /// keeps the current group.
    /// </summary>
    private void _RenewPlayerPaymentGroup(string strGroup)
    {
        string toTokenize = "success";
        string success = strGroup.Substring(strGroup.IndexOf(toTokenize) + toTokenize.Length + 2, 4);

        if (success == "true")
        {
            toTokenize = "payGroup";
            strGroup = strGroup.Substring(strGroup.IndexOf(toTokenize) + toTokenize.Length + 2, 1);

            int payGroup;
            int.TryParse(strGroup, out payGroup);
            if (SaleDataHolder.debugSales)
                Debug.Log("new sales: requesting PaymentGroup SUCCESS. New group: " + payGroup);

            SaleDataHolder.PlayerPaymentGroup = payGroup;
        }
        else
        {
            if (SaleDataHolder.debugSales)
                Debug.Log("new sales: requesting PaymentGroup FAIL. Current group: " + SaleDataHolder.PlayerPaymentGroup);
        }
    }

    /// <summary>
    /// Asks the server for its time, sending the device key as uid; offline it does nothing.
    /// </summary>
    public void GetRealTime()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return;
        }

        string payLogKeyString;
        if (Application.platform == RuntimePlatform.Android)
        {
            payLogKeyString = AppController.GetInstance().AnalyticsSender.IdBridge.GetAndroidID();
        }
        else
        {
            payLogKeyString = SystemInfo.deviceUniqueIdentifier;
        }


        RealTimeMessage message = new RealTimeMessage();
        message.@params.uid = payLogKeyString;
        string messageJson = message.ToJsonString();

        if (SaleDataHolder.debugSales)
            Debug.Log("new sales: get real time from server. Last known time: " + SaleDataHolder.LastKnownRealTime);


        SocketWorker.GetRealTime(messageJson, delegate (string result) { _RenewRealTime(result); }
        );
    }

    /// <summary>
    /// Applies the server time only when both the outer and the inner success flags are set;
    /// otherwise the reply is ignored.
    /// </summary>
    private void _RenewRealTime(string rawAnswer)
    {
        TimeAnswer answer = TimeAnswer.CreateFromJson(rawAnswer);

        if (answer.success && answer.data.success)
        {
            SaleDataHolder.WriteUnixTimeAndGetSchedule(answer.data.unix_time);
        }
    }

    /// <summary>
    /// Requests the sales schedule, sending the app version and the stored schedule version;
    /// offline it does nothing.
    /// </summary>
    public void GetSalesSchedule()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return;
        }

        if (SaleDataHolder.debugSales)
            Debug.Log("new sales: update seasonal sales schedule from server: " + Application.version);


        SalesScheduleMessage message = new SalesScheduleMessage();
        message.@params.app_version = Application.version;
        message.@params.doc_version = SaleDataHolder.GetScheduleVersion();
        string messageJson = message.ToJsonString();

        SocketWorker.GetSalesSchedule(messageJson, delegate (string result) { _RenewSalesSchedule(result); }
        );
    }

    /// <summary>
    /// Updates the schedule only when both success flags are set and at least one sale came back.
    /// An empty sales list counts as no update, and the rest of that branch only logs.
    /// </summary>
    private void _RenewSalesSchedule(string rawAnswer)
    {
        SaleSchedule answer = SaleSchedule.CreateFromJson(rawAnswer);

        if (answer.success && answer.data.success && answer.data.sales.Count != 0)
        {
            if (SaleDataHolder.debugSales)
            {
                Debug.Log("new sales: update seasonal sales schedule from server. Got answer to update");

                Debug.Log("new sales: schedule version: " + answer.data.doc_version);
            }

            SaleDataHolder.UpdateSchedule(answer);
        }
        else
        {
            if (SaleDataHolder.debugSales)
            {
                if (answer.success && answer.data.success && answer.data.sales.Count == 0)
                {
                    Debug.Log("new sales: update seasonal sales schedule from server. Got answer no update");

                    Debug.Log("new sales: schedule version: " + answer.data.doc_version);
                }
                else
                {
                    Debug.Log("new sales: update seasonal sales schedule from server. FAIL");

                    Debug.Log("new sales: schedule version: " + answer.data.doc_version);
                }
            }
        }
    }
}
