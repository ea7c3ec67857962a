/*
 * Shows the viral quest as three tasks: play levels, log into a social network, and gather
 * friends, each with a check mark. It also shows a 700-coin reward button that works only once
 * both the level and friend tasks are done. OnEnable rebuilds the view from
 * ViralController.CheckViralQuest and the social worker, then hooks the buttons and the
 * post-finished event; OnDisable unhooks them. Login goes through an auth window whose callbacks
 * refresh the view. Taking the reward records it, shows a reward window and sends analytics. The
 * callback from AddCallback runs on CloseWindow, and the one from AddPlayMoreCallback runs on the
 * play-more button.
 */
using System;
using UnityEngine;

public class QuestWindow : BaseWindow
{
	public tk2dUIItem CloseButton;

	/// <summary>
	/// Index 0 is the level task, 1 the social login and 2 the friends task. CheckedBG uses the
	/// same indices.
	/// </summary>
	public GameObject[] Checked;

	public GameObject[] CheckedBG;

	/// <summary>
	/// Index 0 holds the level task text and index 1 the login task text.
	/// </summary>
	public GameObject[] TaskTexts;

	public tk2dUIItem InviteButton;

	public tk2dUIItem LoginButton;

	public tk2dUIItem Play10Button;

	[SerializeField]
	private tk2dUIItem GetButton;

	[SerializeField]
	private tk2dBaseSprite GetButtonGraphics;

	private Action _callback;

	private Action playMoreCallback;

	public GameObject[] windowTexts;

	public GameObject Indicator;

	public GameObject FBIcon;

	public GameObject LoginText;

	/// <summary>
	/// Index 0 is shown while the reward is locked, index 1 once it is unlocked.
	/// </summary>
	public GameObject[] GetButtonTexts;

	public TextMeshController IngameFriends;

	public TextMeshController LevelsDone;

	public tk2dSprite CoinsSprite;

	/// <summary>
	/// Holds the post started by this window, so post-finished events for any other post are
	/// ignored.
	/// </summary>
	private PostWallData _postWallData;

	[SerializeField]
	private BaseShareIndication _shareInidcation;

	/// <summary>
	/// Set by SetPaywallDocking; it switches the analytics screen to season unlock.
	/// </summary>
	private bool _fromPaywallDocking;

	/// <summary>
	/// Latched in SendShowViewData from the tutorial-session flag. It selects the tutorial docking
	/// for login and VK invites and the tutorial screen name.
	/// </summary>
	private bool _tutorial;

	public void AddCallback(Action callback)
	{
		_callback = callback;
	}

	public void AddPlayMoreCallback(Action callback)
	{
		playMoreCallback = callback;
	}

	public void SetPaywallDocking()
	{
		_fromPaywallDocking = true;
	}

	/// <summary>
	/// On first enable Unity runs OnEnable before Start, so RefreshWindow has already run once
	/// here. Start fills in the 700-coin label, sends the show-view event and sets the reward
	/// button state again.
	/// </summary>
	private void Start()
	{
		foreach (GameObject buttonText in GetButtonTexts)
		{
			buttonText.GetComponent<TextMeshController>().Text = string.Format(LangManager.GetText(LangElement.btn_getReward), 700);
			buttonText.GetComponent<TextMeshController>().Commit();
		}
		ViralDataModel.ViralQuestData viralQuestData = ViralController.CheckViralQuest();
		SendShowViewData(viralQuestData);
		if (viralQuestData.Friends && viralQuestData.Levels)
		{
			GetButtonGraphics.SetSprite("btnGreen2");
			CoinsSprite.SetSprite("coins");
			GetButtonTexts[0].SetActive(false);
			GetButtonTexts[1].SetActive(true);
		}
		else
		{
			GetButtonGraphics.SetSprite("btnGrey2");
			CoinsSprite.SetSprite("Viral_coin_grey");
			GetButtonTexts[0].SetActive(true);
			GetButtonTexts[1].SetActive(false);
			// While the quest is unfinished, the tk2dUIItem component of the reward button is
			// removed, so the button no longer raises clicks.
			UnityEngine.Object.Destroy(GetButton);
		}
		foreach (GameObject text in windowTexts)
		{
			text.GetComponent<TextMeshController>().ChangeFontOfText();
		}
	}

	protected void OnEnable()
	{
		// The view is rebuilt on every enable, before the handlers are attached.
		RefreshWindow();
		CloseButton.OnClickUIItem += OnButtonClosePressed;
		InviteButton.OnClickUIItem += OnInviteButtonPressed;
		GetButton.OnClickUIItem += GetButton_OnClickUIItem;
		LoginButton.OnClickUIItem += OnLoginButtonPressed;
		Play10Button.OnClickUIItem += PlayMore;
		// The matching removal in OnDisable stops the social worker's event from keeping this
		// window's handler after the window is disabled.
		AppController.GetInstance().SocialWorker.OnPostFinished += _socialWorker_OnPostFinished;
	}

	protected void OnDisable()
	{
		CloseButton.OnClickUIItem -= OnButtonClosePressed;
		InviteButton.OnClickUIItem -= OnInviteButtonPressed;
		GetButton.OnClickUIItem -= GetButton_OnClickUIItem;
		LoginButton.OnClickUIItem -= OnLoginButtonPressed;
		Play10Button.OnClickUIItem -= PlayMore;
		AppController.GetInstance().SocialWorker.OnPostFinished -= _socialWorker_OnPostFinished;
	}

	private void _socialWorker_OnPostFinished(bool success, PostWallData data)
	{
		// The check is by reference, so only the PostWallData instance created in PostEllavexOK
		// drives the share indicator.
		if (_postWallData != null && _postWallData == data)
		{
			_shareInidcation.OnShareFinished(success);
		}
	}

	private void RefreshWindow(bool test = false)
	{
		SocialWorker socialWorker = AppController.GetInstance().SocialWorker;
		ViralDataModel.ViralQuestData viralQuestData = ViralController.CheckViralQuest();
		Checked[0].SetActive(viralQuestData.Levels);
		Checked[1].SetActive(socialWorker.GetCurrentType() != SocialNetworkType.None);
		Checked[2].SetActive(viralQuestData.Friends);
		// The backgrounds follow activeInHierarchy, not the quest data directly, so a mark hidden
		// by an inactive parent also hides its background.
		CheckedBG[0].SetActive(Checked[0].activeInHierarchy);
		CheckedBG[1].SetActive(Checked[1].activeInHierarchy);
		CheckedBG[2].SetActive(Checked[2].activeInHierarchy);
		// The test flag forces only the login mark on, after the backgrounds are already set, so
		// CheckedBG[1] is left as it was.
		if (test)
		{
			Checked[1].SetActive(true);
		}
		string text = LangManager.GetText(LangElement.quest_mobile_levels);
		// Done: hide the play button, show "(10/10)", move the text to x 290 at size 5. Not done:
		// show the count, for example LevelsCount 4 gives "(4/10)", at x 200 and size 4.
		if (Checked[0].activeInHierarchy)
		{
			Play10Button.gameObject.SetActive(false);
			LevelsDone.Text = string.Format(text, "(10/10)");
			TaskTexts[0].transform.localPosition = new Vector3(290f, TaskTexts[0].transform.localPosition.y, TaskTexts[0].transform.localPosition.z);
			TaskTexts[0].GetComponent<TextMeshController>().TextMesh.characterSize = 5f;
			foreach (TextMesh textMesh in TaskTexts[0].GetComponentsInChildren<TextMesh>())
			{
				textMesh.characterSize = 5f;
			}
		}
		else
		{
			Play10Button.gameObject.SetActive(true);
			LevelsDone.Text = string.Format(text, "(" + viralQuestData.LevelsCount + "/10)");
			TaskTexts[0].transform.localPosition = new Vector3(200f, TaskTexts[0].transform.localPosition.y, TaskTexts[0].transform.localPosition.z);
			TaskTexts[0].GetComponent<TextMeshController>().TextMesh.characterSize = 4f;
			foreach (TextMesh textMesh in TaskTexts[0].GetComponentsInChildren<TextMesh>())
			{
				textMesh.characterSize = 4f;
			}
		}
		LevelsDone.Commit();
		text = LangManager.GetText(LangElement.quest_mobile_friends);
		// Logged in: hide the login button and show the friends count, for example "(1/3)", or
		// "(3/3)" once done. Not logged in: show "(0/3)" whatever FriendsCount holds.
		if (Checked[1].activeInHierarchy)
		{
			LoginButton.gameObject.SetActive(false);
			TaskTexts[1].transform.localPosition = new Vector3(290f, TaskTexts[1].transform.localPosition.y, TaskTexts[1].transform.localPosition.z);
			TaskTexts[1].GetComponent<TextMeshController>().TextMesh.characterSize = 5f;
			foreach (TextMesh textMesh in TaskTexts[1].GetComponentsInChildren<TextMesh>())
			{
				textMesh.characterSize = 5f;
			}
			if (Checked[2].activeInHierarchy)
			{
				IngameFriends.Text = string.Format(text, "(3/3)");
			}
			else
			{
				IngameFriends.Text = string.Format(text, "(" + viralQuestData.FriendsCount + "/3)");
			}
		}
		else
		{
			TaskTexts[1].transform.localPosition = new Vector3(200f, TaskTexts[1].transform.localPosition.y, TaskTexts[1].transform.localPosition.z);
			TaskTexts[1].GetComponent<TextMeshController>().TextMesh.characterSize = 4f;
			foreach (TextMesh textMesh in TaskTexts[1].GetComponentsInChildren<TextMesh>())
			{
				textMesh.characterSize = 4f;
			}
			IngameFriends.Text = string.Format(text, "(0/3)");
			LoginButton.gameObject.SetActive(true);
			IngameFriends.Text = string.Format(text, "(0/3)");
		}
		IngameFriends.Commit();
		// Repeats the reward button state from Start, so a refresh after login or progress brings
		// the button back in line with the quest data.
		if (viralQuestData.Friends && viralQuestData.Levels)
		{
			GetButtonGraphics.SetSprite("btnGreen2");
			CoinsSprite.SetSprite("coins");
			GetButtonTexts[0].SetActive(false);
			GetButtonTexts[1].SetActive(true);
		}
		else
		{
			GetButtonGraphics.SetSprite("btnGrey2");
			CoinsSprite.SetSprite("Viral_coin_grey");
			GetButtonTexts[0].SetActive(true);
			GetButtonTexts[1].SetActive(false);
			UnityEngine.Object.Destroy(GetButton);
		}
		// Russian hides the network icon and centres the login text at x 0. Other languages show
		// the icon only while no network is chosen, and then offset the text to x 22.
		if (LangManager.GetCurrentLanguage() == LangType.RU)
		{
			FBIcon.SetActive(false);
			LoginText.transform.localPosition = new Vector3(0f, LoginText.transform.localPosition.y, LoginText.transform.localPosition.z);
		}
		else if (UserDataHolder.ChosenNetwork == SocialNetworkType.None)
		{
			FBIcon.SetActive(true);
			LoginText.transform.localPosition = new Vector3(22f, LoginText.transform.localPosition.y, LoginText.transform.localPosition.z);
		}
		else
		{
			FBIcon.SetActive(false);
			LoginText.transform.localPosition = new Vector3(0f, LoginText.transform.localPosition.y, LoginText.transform.localPosition.z);
		}
		TextMeshController loginTaskText = TaskTexts[1].GetComponent<TextMeshController>();
		// Russian uses the template as it stands. Other languages insert the chosen network's
		// name, and a network outside the four cases leaves the text unchanged.
		if (LangManager.CurrentLanguage == LangType.RU)
		{
			loginTaskText.Text = LangManager.GetText(LangElement.quest_mobile_login);
		}
		else
		{
			switch (UserDataHolder.ChosenNetwork)
			{
			case SocialNetworkType.None:
				loginTaskText.Text = string.Format(LangManager.GetText(LangElement.quest_mobile_login), "Facebook");
				break;
			case SocialNetworkType.OK:
				loginTaskText.Text = string.Format(LangManager.GetText(LangElement.quest_mobile_login), "OK.ru");
				break;
			case SocialNetworkType.VK:
				loginTaskText.Text = string.Format(LangManager.GetText(LangElement.quest_mobile_login), "VK.com");
				break;
			case SocialNetworkType.Facebook:
				loginTaskText.Text = string.Format(LangManager.GetText(LangElement.quest_mobile_login), "Facebook");
				break;
			}
		}
		loginTaskText.Commit();
	}

	private void GetButton_OnClickUIItem(tk2dUIItem obj)
	{
		// The reward is recorded before the window closes, and _callback runs from CloseWindow.
		OnQuestRewardToken();
		CloseWindow();
	}

	private void PlayMore(tk2dUIItem obj)
	{
		if (playMoreCallback != null)
		{
			playMoreCallback();
		}
		CloseWindow();
	}

	private int GetCompletedTask(ViralDataModel.ViralQuestData data)
	{
		// Starts at 1, so the result ranges from 1 to 3. Levels done with friends not done gives
		// 2.
		int completedTasks = 1;
		if (data.Levels)
		{
			completedTasks++;
		}
		if (data.Friends)
		{
			completedTasks++;
		}
		return completedTasks;
	}

	private void SendShowViewData(ViralDataModel.ViralQuestData data)
	{
		AnalyticsSender analyticsSender = AppController.GetAnalyticsSender();
		AnalyticsEvent analyticsEvent = new AnalyticsEvent();
		analyticsEvent.event_id = "10.3";
		analyticsEvent.event_name = "app task";
		analyticsEvent.event_category = "screen view";
		int completedTasks = 1;
		if (data.Levels)
		{
			completedTasks++;
		}
		if (data.Friends)
		{
			completedTasks++;
		}
		// event_value repeats GetCompletedTask's count, and value5 carries the total of three
		// tasks.
		analyticsEvent.event_value = completedTasks;
		analyticsEvent.value5 = 3;
		if (_fromPaywallDocking)
		{
			analyticsEvent.screen = "season unlock";
		}
		else
		{
			analyticsEvent.screen = "app task";
		}
		// The tutorial screen overrides the paywall and app-task screens. The session flag is
		// cleared right away, so later opens are not counted as tutorial, while _tutorial keeps
		// the state for this window.
		if (UserDataHolder.seasonTutorialSession)
		{
			_tutorial = true;
			analyticsEvent.screen = "tutorial";
		}
		UserDataHolder.seasonTutorialSession = false;
		analyticsSender.SendEvent(analyticsEvent);
	}

	private void OnInviteButtonPressed(tk2dUIItem obj)
	{
		SocialWorker socialWorker = AppController.GetInstance().SocialWorker;
		// VK opens its own invite window with the docking and the completed-task count. With no
		// network, the login flow runs with a null item.
		switch (socialWorker.GetCurrentType())
		{
		case SocialNetworkType.Facebook:
			socialWorker.ShowInviteFriendsWindow(InviteWindowMode.Invite);
			break;
		case SocialNetworkType.VK:
		{
			VkInviteWindow vkInviteWindow = AppController.GetInstance().WindowsController.ShowWindow(WindowType.VkInvite) as VkInviteWindow;
			vkInviteWindow.SetIsFromViralQuest((!_tutorial) ? VKInviteWindowDocking.ViralQuest : VKInviteWindowDocking.ViralQuestTutorial, GetCompletedTask(ViralController.CheckViralQuest()), _fromPaywallDocking);
			break;
		}
		case SocialNetworkType.OK:
			socialWorker.ShowInviteFriendsWindow(InviteWindowMode.Invite);
			break;
		case SocialNetworkType.None:
			OnLoginButtonPressed(null);
			break;
		}
	}

	private void PostEllavexOK()
	{
		// The same message, link and picture fill both the default fields and the OK-specific sets
		// before the post is sent and the share indicator starts.
		string ellavexOKPost = PostWallPictures.GetEllavexOKPost();
		string text = "\"Весёлый огород\" на телефоне! Скачивай тоже, будем дружить огородами!";
		_postWallData = new PostWallData(text, "http://ok.ru/game/gardengame", ellavexOKPost);
		_postWallData.LinkSet.Add(SocialNetworkType.OK, "http://ok.ru/game/gardengame");
		_postWallData.MessageSet.Add(SocialNetworkType.OK, text);
		_postWallData.PictureSet.Add(SocialNetworkType.OK, PostWallPictures.GetEllavexOKPost());
		AppController.GetInstance().SocialWorker.PostWall(_postWallData);
		_shareInidcation.StartShare();
		UserDataHolder.GoogleAchievementsFriendsInvite(true);
	}

	/// <summary>
	/// true shows the busy indicator and hides the login and play buttons, false does the reverse.
	/// The RefreshWindow that follows then hides again any button whose task is done, so the final
	/// visibility follows quest state.
	/// </summary>
	private void LockLoginControls(bool turnOn)
	{
		if (turnOn)
		{
			Indicator.SetActive(true);
			LoginButton.gameObject.SetActive(false);
			Play10Button.gameObject.SetActive(false);
		}
		else
		{
			Indicator.SetActive(false);
			LoginButton.gameObject.SetActive(true);
			Play10Button.gameObject.SetActive(true);
		}
		RefreshWindow();
	}

	private void OnLoginButtonPressed(tk2dUIItem obj)
	{
		SocialWorker socialWorker = AppController.GetInstance().SocialWorker;
		// Does nothing when a network is already active. Online it opens the auth window, with
		// tutorial or quest docking; offline it shows the no-internet info window.
		if (socialWorker.GetCurrentType() != SocialNetworkType.None)
		{
			return;
		}
		if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			AuthWindow authWindow = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Auth) as AuthWindow;
			if (_tutorial)
			{
				authWindow.Init(OnLoginWindowClosed, AuthWindowDocking.TutorialAppTask, OnLoginFinished);
				UserDataHolder.loginReason = AuthWindowDocking.TutorialAppTask;
			}
			else
			{
				authWindow.Init(OnLoginWindowClosed, AuthWindowDocking.ViralQuest, OnLoginFinished);
				UserDataHolder.loginReason = AuthWindowDocking.ViralQuest;
			}
		}
		else
		{
			InfoWindow infoWindow = AppController.GetInstance().WindowsController.ShowWindow(WindowType.Info) as InfoWindow;
			infoWindow.Init(LangElement.NoInternetHeader, LangElement.NoInternetMessage);
		}
	}

	private void OnLoginWindowClosed(SocialNetworkType type)
	{
		// None means the auth window was dismissed. Otherwise it logs in with the chosen network
		// and runs OnLoginFinished whatever the response holds.
		if (type != SocialNetworkType.None)
		{
			LoginOptions loginOptions = new LoginOptions();
			loginOptions.SocialNetwork = type;
			AppController.GetInstance().SocialWorker.Login(loginOptions.SocialNetwork, response => OnLoginFinished());
		}
	}

	private void OnLoginFinished()
	{
		RefreshWindowAfterLogin();
		LockLoginControls(false);
	}

	private void RefreshWindowAfterLogin()
	{
		// Closes the window only when online, logged in and the current network is OK; in every
		// other case it does nothing.
		if (Application.internetReachability != NetworkReachability.NotReachable && AppController.GetInstance().SocialWorker.IsLogined()){
			SocialNetworkType currentType = AppController.GetInstance().SocialWorker.GetCurrentType();
			if (currentType == SocialNetworkType.OK)
			{
				OnWindowClose();
				return;
			}
		}
	}

	private void SendViralQuestData()
	{
		AppController appController = AppController.GetInstance();
		AnalyticsEvent analyticsEvent = new AnalyticsEvent();
		analyticsEvent.event_name = "app task";
		analyticsEvent.event_category = "app gift";
		analyticsEvent.event_label = "get coins";

		// Screen priority runs tutorial first, then paywall, then app task. The viral id is
		// increased before the event is sent.
		if (_fromPaywallDocking)
		{
			analyticsEvent.screen = "season unlock";
		}
		else
		{
			analyticsEvent.screen = "app task";
		}
		if (_tutorial)
		{
			analyticsEvent.screen = "tutorial";
		}
		analyticsEvent.event_id = "10.4";
		analyticsEvent.coin_operations = 700;
		analyticsEvent.value5 = 3;
		analyticsEvent.event_value = 3;
		appController.AnalyticsSender.IncreaseViralId();
		appController.AnalyticsSender.SendEvent(analyticsEvent);
	}

	private void OnQuestRewardToken()
	{
		// Order: mark the reward completed, report it to ViralController, show a 700-coin reward
		// window, then send analytics.
		UserDataHolder.OnQuestRewardCompleted();
		ViralController.ReportQuestRewardToken();
		RewardWindow rewardWindow = _windowsController.ShowWindow(WindowType.Reward) as RewardWindow;
		rewardWindow.Init(new RewardData(700, false), null);
		SendViralQuestData();
	}

	protected void OnButtonClosePressed(tk2dUIItem obj)
	{
		CloseWindow();
	}

	private void CloseWindow()
	{
		// The window closes before _callback runs. RefreshWindowAfterLogin calls OnWindowClose
		// directly, so closing through that path skips _callback.
		OnWindowClose();
		if (_callback != null)
		{
			_callback();
		}
	}
}
