/*
 * Drives the window shown before a level starts. It reads the current season and level, requests
 * friend scores, lays out the level's goal icons, shows the saved score and stars, and sends a
 * screen-view analytics event. A social panel chooses between an offline or not-logged-in variant
 * and a connected variant, and shows language-specific network buttons. Button presses lead into a
 * login flow through the auth window, after which the panel and friend scores are refreshed. Once
 * HideEllaVex runs, the social refresh and login handlers return without doing anything. Pressing
 * play starts the battle only while lives remain; otherwise the lives shop opens.
 */
using Data.Seasons;
using UnityEngine;

public class LevelStartWindow : BaseLevelWindow {
    [SerializeField] private tk2dUIItem playButton;

    public GameObject[] windowTexts;

    public GameObject[] taskSpritesGO;

    public GameObject[] taskCells;

    /// <summary>
    /// Index 0 is shown when offline or when no network is connected, index 1 when Facebook, VK or
    /// OK is connected.
    /// </summary>
    public GameObject[] EllaVexByConnection;
    public GameObject EnGroup, RuGroup;

    /// <summary>
    /// These markers are hidden once the user has logged in at least once.
    /// </summary>
    public GameObject[] RewardGroup;
    public tk2dUIItem OKbutton, VKbutton, FBbutton, FBbutton2;
    public tk2dUIItem[] InviteButtons;

    /// <summary>
    /// Kept so _socialWorker_OnPostFinished can tell this window's post from other posts.
    /// </summary>
    private PostWallData _postWallData;

    [SerializeField] private BaseShareIndication _shareInidcation;

    /// <summary>
    /// Set by HideEllaVex; every social refresh and login handler checks it first.
    /// </summary>
    private bool _ellaVexHidden;


    /// <summary>
    /// _season and _level must be set before the friend score request and the refresh methods,
    /// which all read them.
    /// </summary>
    private void Start() {
        UserDataHolder.ConsumeSendLoadProblemData();
        _season = AppController.GetInstance().currentSeason;
        _level = AppController.GetInstance().currentLevel;
        _socialWorker.GetFriendsScore(_season,_level);
	    RefreshEllaVex();
        RefreshTexts();
        RefreshTasksGraphics();
        RefreshStarsGraphics(UserDataHolder.GetStarsForLevel(_season, _level));
        SendShowWindowAnalytics();
        RefreshDynamicEllavex();

        foreach (var text in windowTexts)
        {
            text.GetComponent<TextMeshController>().ChangeFontOfText();
        }
    }

    private void RefreshTasksGraphics() {

        SeasonLevel levelSettings = AppController.GetInstance().LoadLevel(_season, _level);

        int tasksCount = 0;


        // Only tasks with a positive value get an icon, and the icons fill the sprite slots in
        // order, so the count of such tasks chooses the layout below.
        foreach(var task in levelSettings.tasks){
            if (task.Value > 0)
            {
                taskSpritesGO[tasksCount].GetComponent<tk2dSprite>().SetSprite(TaskParticlesController.GetSpriteName(task.Key));
                tasksCount++;
            }
        }

        // Shifts are added to the current local position, so the layout is meant to run once per
        // window. One task moves cell 0 right by 120 and hides the other two cells. Two tasks move
        // cells 0 and 1 by 50 and 70 and hide the third. Three or zero tasks leave the cells as
        // placed.
        switch (tasksCount) {
            case 1:
                taskCells[0].transform.localPosition =
                    new Vector3(taskCells[0].transform.localPosition.x + 120,
                        taskCells[0].transform.localPosition.y, taskCells[0].transform.localPosition.z);
                taskCells[1].SetActive(false);
                taskCells[2].SetActive(false);
                break;
            case 2:
                taskCells[0].transform.localPosition =
                    new Vector3(taskCells[0].transform.localPosition.x + 50,
                        taskCells[0].transform.localPosition.y, taskCells[0].transform.localPosition.z);
                taskCells[1].transform.localPosition =
                    new Vector3(taskCells[1].transform.localPosition.x + 70,
                        taskCells[1].transform.localPosition.y, taskCells[1].transform.localPosition.z);
                taskCells[2].SetActive(false);
                break;
            case 3:
                break;
        }
    }

    /// <summary>
    /// Hides the checked mark under each of the three goal sprites. Each sprite needs a child with
    /// exactly that name, since Find returns null otherwise.
    /// </summary>
    void SetCheckedGraphics(int score) {
       
        taskSpritesGO[0].transform.Find("target1Checked").gameObject.SetActive(false);
       
        taskSpritesGO[1].transform.Find("target2Checked").gameObject.SetActive(false);
        
        taskSpritesGO[2].transform.Find("target3Checked").gameObject.SetActive(false);
    }

    void RefreshTexts() {
        string text = LangManager.GetText(LangElement.victoryDialogTitleStart);
        // The localized title is a format template, and the readable level number fills its
        // placeholder.
        _headerTextMesh.Text=string.Format(text, AppController.GetInstance().GetCurrentReadableLevelNubmer());
        _headerTextMesh.Commit();

        text = LangManager.GetText(LangElement.ulw_score);
        int score = UserDataHolder.GetScoreForLevel(_season,_level);
        SetCheckedGraphics(score);
        scoreText.Text=
            string.Format(text, score.ToString());
        scoreText.Commit();
    }

	/// <summary>
	/// Each subscription here has a matching removal in OnDisable, so repeated enable and disable
	/// cycles leave one handler per event.
	/// </summary>
	protected override void OnEnable() {
	    base.OnEnable();
	    playButton.OnClickUIItem += OnPlayButtonPressed;
        OKbutton.OnClickUIItem += OnOKButtonPressed;
		FBbutton.OnClickUIItem += OnFBButtonPressed;
        FBbutton2.OnClickUIItem += OnFBButtonPressed;
        VKbutton.OnClickUIItem += OnVKButtonPressed;

        foreach (var button in InviteButtons)
        {
            button.OnClickUIItem += OnInvitePressed;
        }


        _socialWorker.OnPostFinished += _socialWorker_OnPostFinished;
    }

	protected override void OnDisable() {
	    base.OnDisable();
	    playButton.OnClickUIItem -= OnPlayButtonPressed;
        OKbutton.OnClickUIItem -= OnOKButtonPressed;
		FBbutton.OnClickUIItem -= OnFBButtonPressed;
        FBbutton2.OnClickUIItem -= OnFBButtonPressed;
        VKbutton.OnClickUIItem -= OnVKButtonPressed;

        foreach (var button in InviteButtons)
        {
            button.OnClickUIItem -= OnInvitePressed;
        }


        _socialWorker.OnPostFinished -= _socialWorker_OnPostFinished;
    }

    void SendShowWindowAnalytics() {

        AppController app = AppController.GetInstance();
        AnalyticsEvent eventData = new AnalyticsEvent();

        eventData.event_name = "level choose";
        eventData.event_category = "screen view";
        eventData.event_id = "2.1";
        // event_count is the attempt about to be made: with 2 earlier attempts it sends 3. value5
        // turns the zero-based season into a 1-based one.
        eventData.event_count = UserDataHolder.GetLevelAttempt(app.currentSeason, app.currentLevel) + 1;
        eventData.value2 = UserDataHolder.GetStarsForLevel(app.currentSeason, app.currentLevel);
        eventData.value5 = app.currentSeason + 1;
        eventData.screen = "level start";
        AppController.GetAnalyticsSender().SendEvent(eventData);
    }

    /// <summary>
    /// Analytics are sent before IncreaseAttemtps, so the event's played-before check and attempt
    /// count reflect the state before this attempt. Without lives, the lives shop opens and this
    /// window closes.
    /// </summary>
    void OnPlayButtonPressed(tk2dUIItem obj) {
        if (UserDataHolder.GetLives() > 0) {
            playButton.enabled = false;
            AppController.GetInstance().StartBattle();
            SendPlayButtonAnalytics();
            UserDataHolder.IncreaseAttemtps();
        }
        else
        {
            _windowsController.ShowWindow(WindowType.BuyLives);
            OnWindowClose();
        }
    }

    void SendPlayButtonAnalytics() {

        AppController app = AppController.GetInstance();
        AnalyticsEvent eventData = new AnalyticsEvent();

        // A level never played before sends the "new game" event with a count of 1. Otherwise
        // "replay game" carries the next attempt number and whether the level is passed, as 1 or
        // 0.
        if (!UserDataHolder.IsLevelPlayedBefore(app.currentSeason, app.currentLevel)) {
            eventData.event_name = "new game";
            eventData.event_category = "click start game";
            eventData.screen = "level start";
            eventData.event_id = "2.2";
            eventData.event_count = 1;
            eventData.value5 = app.currentSeason + 1;
        }
        else {
            eventData.event_name = "replay game";
            eventData.event_category = "click start game";
            eventData.event_label = "replay from map";
            eventData.screen = "level start";
            eventData.event_id = "2.3";
            eventData.event_count = UserDataHolder.GetLevelAttempt(app.currentSeason, app.currentLevel) + 1;
            eventData.value2 = UserDataHolder.IsLevelPassed(app.currentSeason, app.currentLevel) ? 1 : 0;
            eventData.value5 = app.currentSeason + 1;
        }

        eventData.level = AppController.GetInstance().GetCurrentReadableLevelNubmer();

        app.AnalyticsSender.SendEvent(eventData);
    }

    protected override void OnCloseButtonPressed(tk2dUIItem obj) {
        OnWindowClose();
    }




    /// <summary>
    /// The panels stay hidden afterwards because RefreshDynamicEllavex and the login handlers
    /// return at once while the flag is set.
    /// </summary>
    public void HideEllaVex()
    {
        EllaVexByConnection[0].SetActive(false);
        EllaVexByConnection[1].SetActive(false);
        _ellaVexHidden = true;
    }


    void RefreshDynamicEllavex()
    {
        if(_ellaVexHidden)
            return;

        RefreshNetworksByLang();
        RefreshRewardSymbols();

        // Offline always shows variant 0, whatever the current network type is.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            EllaVexByConnection[0].SetActive(true);
            EllaVexByConnection[1].SetActive(false);
        }
        else
        {
            // Facebook, VK and OK each show the connected variant, and None shows variant 0. Any
            // other value leaves both variants as they were.
            switch (AppController.GetInstance().SocialWorker.GetCurrentType())
            {
                    case SocialNetworkType.Facebook: EllaVexByConnection[1].SetActive(true);
                    EllaVexByConnection[0].SetActive(false);
                    break;

                    case SocialNetworkType.VK: EllaVexByConnection[1].SetActive(true);
                    EllaVexByConnection[0].SetActive(false);
                    break;

                    case SocialNetworkType.OK: EllaVexByConnection[1].SetActive(true);
                    EllaVexByConnection[0].SetActive(false);
                    break;

                    case SocialNetworkType.None: EllaVexByConnection[1].SetActive(false);
                    EllaVexByConnection[0].SetActive(true);
                    break;
            }
        
            
        }

    }

    void RefreshNetworksByLang()
    {
        if(_ellaVexHidden)
            return;
        

        // Russian shows RuGroup; English and every other language show EnGroup.
        switch (LangManager.CurrentLanguage)
        {
            case LangType.RU:
                RuGroup.SetActive(true);
                EnGroup.SetActive(false);
                break;
            case LangType.EN:
                EnGroup.SetActive(true);
                RuGroup.SetActive(false);
                break;
            default:
                EnGroup.SetActive(true);
                RuGroup.SetActive(false);
                break;
        }

        // A chosen network overrides the language choice with EnGroup and sets FBbutton2's child
        // sprite to that network's long art. This is why OnFBButtonPressed routes by
        // ChosenNetwork.
        if (UserDataHolder.ChosenNetwork != SocialNetworkType.None)
        {
            EnGroup.SetActive(true);
            RuGroup.SetActive(false);
            switch (UserDataHolder.ChosenNetwork)
            {
                    case SocialNetworkType.Facebook: 
                        FBbutton2.gameObject.transform.Find("Sprite").gameObject.GetComponent
                            <tk2dSprite>().SetSprite("FB_Long");
                        break;
                    case SocialNetworkType.OK: 
                        FBbutton2.gameObject.transform.Find("Sprite").gameObject.GetComponent
                            <tk2dSprite>().SetSprite("OK_Long");
                        break;
                    case SocialNetworkType.VK:
                        FBbutton2.gameObject.transform.Find("Sprite").gameObject.GetComponent
                            <tk2dSprite>().SetSprite("VK_long");
                        break;
            }
        }

        // Runs last so the OK platform layout wins over both choices above.
        CheckOkPlatform();
    }

    void CheckOkPlatform()
    {
        if(_ellaVexHidden)
            return;

        // On the OK platform only the OK button remains visible, inside RuGroup.
        if (AppController.GetInstance().SocialWorker.odnoklassnikiSDKHelper.OdnoklasnikiFromPlatform())
        {
            RuGroup.SetActive(true);
            EnGroup.SetActive(false);
            OKbutton.gameObject.SetActive(true);
            VKbutton.gameObject.SetActive(false);
            FBbutton.gameObject.SetActive(false);
            FBbutton2.gameObject.SetActive(false);
        }
    }

    void RefreshRewardSymbols()
    {
        if(_ellaVexHidden)
            return;
        
        var swork = AppController.GetInstance().SocialWorker;

       // For users who have never logged in, the reward markers keep their scene state.
       if (!swork.NeverLoginedBefore())
       {
           foreach (var rewardSymbol in RewardGroup)
           {
               rewardSymbol.SetActive(false);
           }
       }

    }

    void PopUpAuthWindowAndStartLogin(SocialNetworkType targetType)
    {
        if(_ellaVexHidden)
            return;
        
        // Online, it opens the auth window, sets the login reason and presses the requested
        // network's button on the user's behalf, so login starts without another tap. Offline, it
        // shows the no-internet info window instead.
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            var authWindow = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Auth) as AuthWindow;
            authWindow.Init(OnLoginWindowClosed, AuthWindowDocking.StartGame, OnLoginDialogueClosed); 
            UserDataHolder.loginReason = AuthWindowDocking.StartGame;
            authWindow.OnSocialNetworkButtonPressed(targetType);
        }
        else
        {
            var infoWindow = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Info) as InfoWindow;
            infoWindow.Init(LangElement.NoInternetHeader,LangElement.NoInternetMessage);
        }
    }

    /// <summary>
    /// Refreshes the panel and requests friend scores again so the window reflects the new login.
    /// </summary>
    private void OnLoginDialogueClosed()
    {
        if(_ellaVexHidden)
            return;
        
        RefreshDynamicEllavex();
        _socialWorker.GetFriendsScore(_season,_level);
    }

    void OnLoginWindowClosed(SocialNetworkType type)
    {
        if (_ellaVexHidden)
            return;

        // None means the auth window closed without a network. Otherwise a login starts, and its
        // response, whatever it is, runs the same refresh.
        if (type != SocialNetworkType.None)
        {
            LoginOptions options = new LoginOptions();
            options.SocialNetwork = type;
            _socialWorker.Login(options.SocialNetwork, response => OnLoginDialogueClosed());
        }

    }



    void OnOKButtonPressed(tk2dUIItem obj)
    {
        PopUpAuthWindowAndStartLogin(SocialNetworkType.OK);
    }

    void OnVKButtonPressed(tk2dUIItem obj)
    {
        PopUpAuthWindowAndStartLogin(SocialNetworkType.VK);
    }

    void OnFBButtonPressed(tk2dUIItem obj)
    {
        // None falls back to Facebook; any other chosen network logs into that network.
        switch (UserDataHolder.ChosenNetwork)
        {
            case SocialNetworkType.None: PopUpAuthWindowAndStartLogin(SocialNetworkType.Facebook);
                break;
            case SocialNetworkType.Facebook: PopUpAuthWindowAndStartLogin(SocialNetworkType.Facebook);
                break;
            case SocialNetworkType.VK: PopUpAuthWindowAndStartLogin(SocialNetworkType.VK);
                break;
            case SocialNetworkType.OK: PopUpAuthWindowAndStartLogin(SocialNetworkType.OK);
                break; 
        }
    }


    void OnInvitePressed(tk2dUIItem buttonObj)
    {
        SocialWorker socialWorker = AppController.GetInstance().SocialWorker;

 

        // Facebook and OK use the social worker's invite window, VK opens its own window, and
        // other types open nothing.
        if (socialWorker.GetCurrentType() == SocialNetworkType.Facebook)
        {
            socialWorker.ShowInviteFriendsWindow(InviteWindowMode.Invite);
        }

        if (socialWorker.GetCurrentType() == SocialNetworkType.VK)
        {
            AppController.GetInstance().WindowsController.ShowWindow(WindowType.VkInvite);

        }

        if (socialWorker.GetCurrentType() == SocialNetworkType.OK)
        {
            socialWorker.ShowInviteFriendsWindow(InviteWindowMode.Invite);
        }


        // Set after the window opens and for every type, including types that opened nothing.
        InviteWindow.openedFrom = InviteWindowAnalytics.StartGame;


    }

    void PostEllavexOK()
    {
        string picName = PostWallPictures.GetEllavexOKPost();

        string message = "\"Весёлый огород\" на телефоне! Скачивай тоже, будем дружить огородами!";

        _postWallData = new PostWallData(message, "http://ok.ru/game/gardengame", picName);

        // The same link, message and picture are also stored per network under OK.
        _postWallData.LinkSet.Add(SocialNetworkType.OK, "http://ok.ru/game/gardengame");
        _postWallData.MessageSet.Add(SocialNetworkType.OK, message);
        _postWallData.PictureSet.Add(SocialNetworkType.OK, PostWallPictures.GetEllavexOKPost());

        _socialWorker.PostWall(_postWallData);
        // The indicator starts right after PostWall and is finished by
        // _socialWorker_OnPostFinished.
        _shareInidcation.StartShare();

        SendInviteShareOkData();
        UserDataHolder.GoogleAchievementsFriendsInvite(true);
    }

    #region ANALYTICS

    void SendInviteShareOkData()
    {
        var app = AppController.GetInstance();

        AnalyticsEvent eventData = new AnalyticsEvent();
        eventData.event_name = "start win invite";
        eventData.event_category = "wall post";
        eventData.event_label = "start game";
        eventData.event_id = "8.4";
        // The current viral id is sent and then incremented, so each share event carries its own
        // id.
        eventData.event_count = app.AnalyticsSender.GetViralId();
        app.AnalyticsSender.IncreaseViralId();

        app.AnalyticsSender.SendEvent(eventData);

    }

    #endregion



    void _socialWorker_OnPostFinished(bool success, PostWallData data)
    {
        Debug.Log("_socialWorker_OnPostFinished");
        // Only the result for the post stored in _postWallData finishes the share indicator.
        // Results for other posts, and results before any post, are ignored.
        if (_postWallData != null)
        {
            Debug.Log("_socialWorker_OnPostFinished - 2");
            if (_postWallData == data)
            {
                Debug.Log("_socialWorker_OnPostFinished - 3");
                _shareInidcation.OnShareFinished(success);
            }
        }
    }
}
