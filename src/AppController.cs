using System;
using System.Collections;
using System.IO;
using System.Text;
using Data.Seasons;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The object the engine starts. It lives across scenes, holds the game's controllers, loads the
/// options, the language and the player's data, moves the life and unlimited timers once a second
/// and loads the "map" and "game" scenes.
/// </summary>
public class AppController : MonoBehaviour
{
	private static AppController _instance;

	/// <summary>
	/// Turns on the test cheats (the preview copy of the progress). It must not change while the
	/// player's data is loaded, because UserData decides on it in its constructor.
	/// </summary>
	public bool EnableTestCheats = false;

	public int currentSeason;
	public int currentLevel;

	public event Action OnApplicationUnpause;

	public WindowsController WindowsController { get; private set; }
	public PaymentController PaymentController { get; private set; }
	public SocialWorker SocialWorker { get; private set; }
	public AdHelper AdHelper { get; private set; }
	public AnalyticsSender AnalyticsSender { get; private set; }
	public AvatarLoader AvatarLoader { get; private set; }
	public GoogleGameCenterController GoogleGameCenterController { get; private set; }
	public TestCheatsHelper TestCheatsHelper { get; private set; }

	private AudioSource _musicSource;
	private bool _isMapScene;
	private float _mapIdleTime;

	public static AppController GetInstance()
	{
		return _instance;
	}

	public static AnalyticsSender GetAnalyticsSender()
	{
		return _instance.AnalyticsSender;
	}

	/// <summary>
	/// The controllers come first, since loading the player's data already reports to analytics
	/// and to Play Games; the social worker reads the saved social data, so it is initialised after
	/// the load.
	/// </summary>
	void Awake()
	{
		_instance = this;
		DontDestroyOnLoad(gameObject);

		WindowsController = gameObject.AddComponent<WindowsController>();
		TestCheatsHelper = new TestCheatsHelper();
		AnalyticsSender = gameObject.AddComponent<AnalyticsSender>();
		AdHelper = gameObject.AddComponent<AdHelper>();
		GoogleGameCenterController = gameObject.AddComponent<GoogleGameCenterController>();
		PaymentController = gameObject.AddComponent<PaymentController>();
		AvatarLoader = gameObject.AddComponent<AvatarLoader>();
		SocialWorker = gameObject.AddComponent<SocialWorker>();
		SocialWorker.SocketWorker = gameObject.AddComponent<SocketWorker>();
		if (SocialWorker.odnoklassnikiSDKHelper == null)
		{
			SocialWorker.odnoklassnikiSDKHelper = gameObject.AddComponent<OdnoklassnikiSDKHelper>();
		}
		_musicSource = gameObject.AddComponent<AudioSource>();

		UserDataHolder.LoadOptions();
		LangManager.ChangeLanguage(UserDataHolder.Options.Language);
		ReportMusicSettingsChanges();

		bool isFirstLaunch = !PlayerPrefsSaver.IsHaveUserData();
		UserDataHolder.LoadUserData();
		UserDataHolder.UpdateSalesAnalyticsSession();
		ViralController.Init();

		PaymentController.TryInit();
		GoogleGameCenterController.InitGooglePlayGames();
		GoogleGameCenterController.TryLoginGooglePlayGames(isFirstLaunch);

		SocialWorker.Init();
		if (isFirstLaunch)
		{
			MergeWithOldData();
		}
		if (SocialWorker.WasLoginedBefore())
		{
			SocialWorker.StartSyncroinzation();
		}
		SocialWorker.GetRealTime();
		SocialWorker.MobileGetSpentCoinsGroupMessageRequests();

		GameObject flowerEvent = new GameObject("FlowerEventController");
		DontDestroyOnLoad(flowerEvent);
		flowerEvent.AddComponent<FlowerEvent.FlowerEventController>().Init();
		new GameObject("CrossPromoLoader").AddComponent<CrossPromo>().Init();

		// The game is back: the lives-full notification of the last leave is not needed.
		LocalNotificationManager.CancelAllNotifications();
		StartCoroutine(TimersCoroutine());
		LoadSceneAsync("map");
	}

	/// <summary>
	/// The previous version's save, when its plug-in finds one: Base64 text of its JSON player
	/// record, merged into the player's data, options, social and viral data. Without the plug-in
	/// or the file the player starts new.
	/// </summary>
	private void MergeWithOldData()
	{
		OldDataModel.RootObject oldData = new OldDataModel.RootObject();
		try
		{
			string path = OldDataPath.GetAuthDataPath();
			if (!File.Exists(path))
			{
				return;
			}
			oldData.ReadFromJson(new JsonObject.JSON(Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(path)))));
		}
		catch (Exception ex)
		{
			Debug.Log(ex);
			return;
		}
		DataMerger merger = new DataMerger();
		UserDataHolder.MergeWithOldData(merger, oldData);
		SocialWorker.MergeWithOldData(merger, oldData);
		ViralController.MergeWithOldData(merger, oldData);
		LangManager.ChangeLanguage(UserDataHolder.Options.Language);
	}

	/// <summary>
	/// Readable number counted from 1 over all seasons of 20 levels: season 1, level 4 is 25.
	/// </summary>
	public int GetCurrentReadableLevelNubmer()
	{
		return currentSeason * 20 + currentLevel + 1;
	}

	public SeasonLevel LoadLevel(int season, int level)
	{
		// One JSON file a level: src/Resources/Levels/season_S_level_L.json.
		TextAsset asset = Resources.Load<TextAsset>(string.Format("Levels/season_{0}_level_{1}", season, level));
		return Newtonsoft.Json.JsonConvert.DeserializeObject<SeasonLevel>(asset.text);
	}

	/// <summary>
	/// Spends the life of the level chosen in currentSeason/currentLevel and loads its field.
	/// </summary>
	public void StartBattle()
	{
		UserDataHolder.StartBattle();
		AdHelper.ReportSessionStarted();
		LoadSceneAsync("game");
	}

	/// <summary>
	/// On the next frame the objects of the current scene are unloaded, then the new scene's own
	/// objects are created.
	/// </summary>
	public void LoadSceneAsync(string sceneName)
	{
		StartCoroutine(LoadSceneCoroutine(sceneName));
	}

	private IEnumerator LoadSceneCoroutine(string sceneName)
	{
		_isMapScene = false;
		yield return SceneManager.LoadSceneAsync(sceneName);

		switch (sceneName)
		{
			case "map":
				CreateMapScene();
				break;
			case "game":
				// A new game: moves may be asked of friends again.
				ViralController.playerAskedMovesInCurrentGame = false;
				CreateGameScene();
				break;
		}
	}

	/// <summary>
	/// The map's own code is not part of the game's files: the map is the start window of the
	/// furthest opened level, or the opening of the next season once the last level is won, and
	/// over it the windows for what the game scene won, the path notes and the daily gift.
	/// </summary>
	private void CreateMapScene()
	{
		WindowsController.SetWindowPoint(null);
		if (UserDataHolder.IsNeedUnlockNextSeason())
		{
			// Update offers the level once the window is closed.
			new GameObject("OpenSeasonWindow").AddComponent<OpenSeasonWindow>().Init(UserDataHolder.GetOpenedLevel().OpenedSeason + 1, null);
		}
		else
		{
			OpenLevelStartWindow();
		}
		_isMapScene = true;
		ShowRedirectedWindows();

		if (UserDataHolder.CheckShowPathNotes())
		{
			new GameObject("PathNotesWindow").AddComponent<PathNotesWindow>().Init();
		}
		int giftDay = UserDataHolder.GetEverdayGiftData();
		if (giftDay >= 0)
		{
			WindowsController.ShowWindow<EveryDayGiftWindow>(WindowType.EveryDayGift).Init(giftDay);
		}

		if (FlowerEvent.FlowerEventController.Instance != null)
		{
			FlowerEvent.FlowerEventController.Instance.TryToOpenEventInfoWindow();
		}
	}

	private void OpenLevelStartWindow()
	{
		OpenedLevelData openedLevel = UserDataHolder.GetOpenedLevel();
		currentSeason = openedLevel.OpenedSeason;
		currentLevel = openedLevel.OpenedLevel;
		new GameObject("LevelStartWindow").AddComponent<LevelStartWindow>();
	}

	/// <summary>
	/// Shows once what GameToMapWindowsRedirect carried over: the champion list of the level won,
	/// which has no window of its own and is carried by a plain one, and the bag that the win
	/// opened.
	/// </summary>
	private void ShowRedirectedWindows()
	{
		if (GameToMapWindowsRedirect.ChampionshipResult != null)
		{
			GameObject champion = new GameObject("EllaVexChampion");
			EllaVexChampion ellaVex = champion.AddComponent<EllaVexChampion>();
			champion.AddComponent<BaseWindow>();
			BaseLevelWindow.InitEllaVex(ellaVex, GameToMapWindowsRedirect.ChampionshipSeason, GameToMapWindowsRedirect.ChampionshipLevel);
			GameToMapWindowsRedirect.SetShowChampionshipWindow(null, 0, 0);
		}

		int bagIndex = GameToMapWindowsRedirect.TreasureBagIndex;
		if (bagIndex >= 0)
		{
			int season = GameToMapWindowsRedirect.TreasureResult.levelWinData.Season;
			string stars = UserDataHolder.GetStarsForSeason(season) + "/" + UserDataHolder.GetStarsForBag(bagIndex);
			new GameObject("MapBagHintWindow").AddComponent<MapBagHintWindow>().Init(true, stars, bagIndex, season);
			GameToMapWindowsRedirect.SetShowTreasureWindow(-1, null);
		}
	}

	/// <summary>
	/// Once the map has shown no window for a second, it offers the level again, as the map's level
	/// button would.
	/// </summary>
	void Update()
	{
		if (!_isMapScene || FindObjectOfType<BaseWindow>() != null)
		{
			_mapIdleTime = 0f;
			return;
		}

		_mapIdleTime += Time.deltaTime;
		if (_mapIdleTime >= 1f)
		{
			_mapIdleTime = 0f;
			OpenLevelStartWindow();
		}
	}

	private void CreateGameScene()
	{
		FieldScene.Create(currentSeason, currentLevel, LoadLevel(currentSeason, currentLevel));
	}

	public void ReportMusicSettingsChanges()
	{
		_musicSource.mute = !UserDataHolder.Options.Music;
	}

	/// <summary>
	/// Once a second: the life timer and the unlimited time move on. A life is due once the timer
	/// has run a full interval; CalcualteLives adds it from the clock. Unlimited lives end when
	/// their time is used up.
	/// </summary>
	private IEnumerator TimersCoroutine()
	{
		while (true)
		{
			yield return new WaitForSeconds(1f);

			UserDataHolder.IncreaseTimer();
			UserDataHolder.IncreaseTimers();

			if (UserDataHolder.GetLives() < 5 && UserDataHolder.GetTimer() >= 1800)
			{
				UserDataHolder.CalcualteLives();
			}

			if (UserDataHolder.GetLocalUnlimUnlimStatus() && UserDataHolder.GetLocalUnlimAppEndUnlimTime().TotalSeconds <= 0)
			{
				UserDataHolder.ClearLocalUnlimStatusThroughMap();
			}
		}
	}

	/// <summary>
	/// Leaving saves when the unlimited time was last counted and, with lives missing, schedules a
	/// notification for when they are full; coming back cancels it and counts the days, lives and
	/// unlimited time that passed meanwhile.
	/// </summary>
	void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			UserDataHolder.RefreshLocalUnlimLastEnterTime();
			if (UserDataHolder.GetLives() < 5)
			{
				LocalNotificationManager.SendOneShotNotification((int)UserDataHolder.GetLiveTimeSpan(), LangManager.GetText(LangElement.LivesFullNotificationTitle), LangManager.GetText(LangElement.LivesFullNotificationMessage));
			}
			return;
		}

		LocalNotificationManager.CancelAllNotifications();

		UserDataHolder.RefreshDataAfterUnpause();
		UserDataHolder.TryReplaceLocalUnlimPurcahaseTime();
		ViralController.RefreshDataAfterUnpause();

		if (OnApplicationUnpause != null)
		{
			OnApplicationUnpause();
		}
	}

	void OnApplicationQuit()
	{
		UserDataHolder.RefreshLocalUnlimLastEnterTime();
	}
}
