// Player jobs through the game as the engine starts it: the start and the saved player, lives and
// the lives-full notification, unlimited lives, coins and boosters, daily gift, bags and the next
// level, achievements, language and settings, the viral quest.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.SimpleAndroidNotifications;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Starts the game through TestSupport.Start and checks each player rule by its effect on
/// UserDataHolder, the windows, the scheduled notifications or the logged achievement lines, and
/// many tests restart with freshData false to show the change was saved. Clock-driven rules are
/// reached either by running frames with TestSupport.Run or by moving a saved time backward with
/// ShiftSavedTime, which stands for time passed while the game was closed. Every test ends by
/// checking that Engine.LastException stayed null.
/// </summary>
public class PlayerTests
{
	/// <summary>
	/// Moves a time saved in the player's data by the given seconds, as if that much clock time
	/// had passed while the game was closed.
	/// </summary>
	internal static void ShiftSavedTime(string key, double seconds)
	{
		string json = PlayerPrefs.GetString("user_data");
		// Captures the quoted time after the key; without the key the test fails here rather than
		// in a later timing check.
		var match = Regex.Match(json, "\"" + key + "\":\"([^\"]+)\"");
		Assert.True(match.Success, "no " + key + " in the saved data");
		// Parsed with the invariant culture in the save's own pattern, so the shift is in exact
		// seconds; a negative value moves the time into the past.
		DateTime time = DateTime.ParseExact(match.Groups[1].Value, UserData.TIME_PATTERN, CultureInfo.InvariantCulture);
		string shifted = time.AddSeconds(seconds).ToString(UserData.TIME_PATTERN);
		// Replacing the whole matched pair keeps the rest of the JSON as it was.
		PlayerPrefs.SetString("user_data", json.Replace(match.Value, "\"" + key + "\":\"" + shifted + "\""));
		PlayerPrefs.Save();
	}

	private static LevelEndData Win(int season, int level, int stars)
	{
		// Points scale with stars, 1000 each.
		return new LevelEndData { IsWin = true, Season = season, LevelNumber = level, Stars = stars, Points = 1000 * stars };
	}

	[Fact]
	public void StartCreatesThePlayerAndTheNextStartFindsIt()
	{
		var app = TestSupport.Start();

		// A fresh start lands on the map with the starting player: 5 lives, 150 coins, one
		// SingleTile booster and only season 0 open.
		Assert.Equal("map", SceneManager.GetActiveScene().name);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<LevelStartWindow>());
		Assert.Equal(0, app.currentLevel);
		Assert.Equal(5, UserDataHolder.GetLives());
		Assert.Equal(150, UserDataHolder.GetCoins());
		Assert.Equal(1, UserDataHolder.GetBonus(BonusTypes.SingleTile));
		Assert.True(UserDataHolder.IsSeasonOpened(0));
		Assert.False(UserDataHolder.IsSeasonOpened(1));
		Assert.True(PlayerPrefsSaver.IsHaveUserData());

		UserDataHolder.EndBattle(Win(0, 0, 3));

		// The restart reads the saved win: level 0 keeps its three stars and the map moves on to
		// level 1.
		app = TestSupport.Start(freshData: false);
		Assert.Equal("map", SceneManager.GetActiveScene().name);
		Assert.Equal(3, UserDataHolder.GetStarsForLevel(0, 0));
		Assert.Equal(1, app.currentLevel);

		// With its window closed, the map offers the level again.
		var window = UnityEngine.Object.FindObjectOfType<LevelStartWindow>();
		TestSupport.Click("TakeButton");
		TestSupport.Click("OkButton");
		TestSupport.Click("CloseButton");
		// Waits up to 3 seconds for a level window that is not the one captured before the clicks.
		Assert.True(TestSupport.RunUntil(() =>
		{
			var shown = UnityEngine.Object.FindObjectOfType<LevelStartWindow>();
			return shown != null && shown != window;
		}, 3f));
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void LifeIsSpentAndComesBackAfter1800Seconds()
	{
		TestSupport.Start();

		// Starting a level spends one of the five lives.
		TestSupport.Click("playButton");
		Assert.Equal(4, UserDataHolder.GetLives());
		float timer = UserDataHolder.GetTimer();
		TestSupport.Run(10f);
		// Ten seconds of frames must move the timer at least nine, so the timer counts frame time.
		Assert.True(UserDataHolder.GetTimer() >= timer + 9f, "the life timer does not move with the frames");

		// 1000 seconds back is not yet a full life period: still 4 lives.
		ShiftSavedTime("live_time", -1000);
		TestSupport.Start(freshData: false);
		Assert.Equal(4, UserDataHolder.GetLives());

		// 801 more makes 1801, past 1800, so one life returns.
		ShiftSavedTime("live_time", -801);
		TestSupport.Start(freshData: false);
		Assert.Equal(5, UserDataHolder.GetLives());
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void LivesAreRestoredForCoins()
	{
		TestSupport.Start();
		// 1000 coins on top of 150 make 1150; two battles leave 3 lives.
		UserDataHolder.Award(new[] { new RewardData(1000) });
		UserDataHolder.StartBattle();
		UserDataHolder.StartBattle();
		Assert.Equal(3, UserDataHolder.GetLives());

		UserDataHolder.RestoreLives();

		TestSupport.Start(freshData: false);
		Assert.Equal(5, UserDataHolder.GetLives());
		// 1150 less 850 means restoring the two lives cost 300.
		Assert.Equal(850, UserDataHolder.GetCoins());
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void LeavingWithLivesMissingSchedulesTheLivesFullNotificationAndAStartCancelsIt()
	{
		TestSupport.Start();
		Engine.Quit();
		// Full lives at quit schedule nothing.
		Assert.Empty(NotificationManager.Scheduled);

		UserDataHolder.StartBattle();
		Engine.Quit();
		var notification = Assert.Single(NotificationManager.Scheduled);
		Assert.Equal(LangManager.GetText(LangElement.LivesFullNotificationTitle), notification.Title);
		Assert.Equal(LangManager.GetText(LangElement.LivesFullNotificationMessage), notification.Message);
		// The range allows up to 10 seconds under the 1800-second life period.
		Assert.InRange(notification.Delay.TotalSeconds, 1790, 1800);

		TestSupport.Start(freshData: false);
		Assert.Empty(NotificationManager.Scheduled);
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void UnlimitedLivesLastTheirTimeAndEnd()
	{
		TestSupport.Start();
		// A 60-second unlimited-lives reward; while it lasts, starting a battle spends no life.
		UserDataHolder.Award(new[] { new RewardData(60, true) });
		Assert.True(UserDataHolder.GetLocalUnlimUnlimStatus());

		UserDataHolder.StartBattle();
		Assert.Equal(5, UserDataHolder.GetLives());

		// 62 seconds of frames pass the 60, so the status ends and the next battle costs a life.
		TestSupport.Run(62f);
		Assert.False(UserDataHolder.GetLocalUnlimUnlimStatus());
		UserDataHolder.StartBattle();
		Assert.Equal(4, UserDataHolder.GetLives());
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void BoostersAreBoughtWithCoinsAndUsed()
	{
		TestSupport.Start();
		new GameObject("BuyBonusWindow").AddComponent<BuyBonusWindow>();
		TestSupport.Run(TestSupport.Step);

		// A tornado costs 200 and the new player has 150 coins.
		TestSupport.Click("BuyTornadoButton");
		// Too few coins: neither the coins nor the boosters change.
		Assert.Equal(150, UserDataHolder.GetCoins());
		Assert.Equal(1, UserDataHolder.GetBonus(BonusTypes.Mixer));

		UserDataHolder.Award(new[] { new RewardData(1000) });
		TestSupport.Click("BuyTornadoButton");
		// 1150 less 200 leaves 950.
		Assert.Equal(950, UserDataHolder.GetCoins());
		Assert.Equal(2, UserDataHolder.GetBonus(BonusTypes.Mixer));

		UserDataHolder.UseBonus(BonusTypes.Mixer);
		// One tornado used leaves one, and the restart shows both counts were saved.
		TestSupport.Start(freshData: false);
		Assert.Equal(1, UserDataHolder.GetBonus(BonusTypes.Mixer));
		Assert.Equal(950, UserDataHolder.GetCoins());
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void DailyGiftFollowsTheSevenDayCycle()
	{
		TestSupport.Start();
		// 0 is the day index of the waiting gift; taking it gives 10 coins, and -1 then marks
		// today's gift as taken.
		Assert.Equal(0, UserDataHolder.GetEverdayGiftData());
		Assert.Equal(10, UserDataHolder.ConsumeEveryDayGift(0).Coins);
		Assert.Equal(160, UserDataHolder.GetCoins());
		Assert.Equal(-1, UserDataHolder.GetEverdayGiftData());

		var expected = new[] { 2, 3, 4, 5, 6, 0 };
		// Days run 1 through 6 and then wrap to 0, each start a day after the last visit.
		foreach (int day in expected.Prepend(1))
		{
			// The next day: the visit saved the day before.
			ShiftSavedTime("visit_time", -24 * 3600);
			TestSupport.Start(freshData: false);
			Assert.Equal(day, UserDataHolder.GetEverdayGiftData());
			UserDataHolder.ConsumeEveryDayGift(day);
		}
		// Day 2 gave its 5 moves to the next level, day 4 a pitchfork, day 6 a plow.
		Assert.Equal(2, UserDataHolder.GetBonus(BonusTypes.SingleTile));
		Assert.Equal(2, UserDataHolder.GetBonus(BonusTypes.LineVertical));

		// A day missed starts the cycle again.
		ShiftSavedTime("visit_time", -3 * 24 * 3600);
		TestSupport.Start(freshData: false);
		// A last visit three days back resets the index to 0.
		Assert.Equal(0, UserDataHolder.GetEverdayGiftData());
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void WinsOpenTheNextLevelAndTheBags()
	{
		TestSupport.Start();

		EndBattleResult result = UserDataHolder.EndBattle(Win(0, 0, 3));
		// The first win of level 0 counts both as a first win and as a newly opened level, and the
		// next level is 1.
		Assert.True(result.IsFirstWin);
		Assert.True(result.IsNewLevel);
		Assert.Equal(1, UserDataHolder.GetOpenedLevel().OpenedLevel);
		Assert.Equal(1, UserDataHolder.GetNextLevel(0, 0).NextLevel);

		// 7 levels of 3 stars cross 20 stars: bag 0 gives 100 coins once.
		for (int level = 1; level < 6; level++)
		{
			// Six levels of three stars make 18, under 20, so no bag opens and the index is -1.
			Assert.Equal(-1, UserDataHolder.EndBattle(Win(0, level, 3)).GetOpenedBagIndex());
		}
		// The seventh three-star win brings 21 stars: 150 + 100 = 250 coins.
		result = UserDataHolder.EndBattle(Win(0, 6, 3));
		Assert.Equal(0, result.GetOpenedBagIndex());
		Assert.Equal(250, UserDataHolder.GetCoins());
		// Winning level 6 again opens no bag and pays nothing.
		Assert.Equal(-1, UserDataHolder.EndBattle(Win(0, 6, 3)).GetOpenedBagIndex());
		Assert.Equal(250, UserDataHolder.GetCoins());
		Assert.Equal(7, UserDataHolder.GetOpenedLevel().OpenedLevel);

		// The last level of a season leads into the next season only once it is opened.
		NextLevelData next = UserDataHolder.GetNextLevel(0, 19);
		Assert.True(next.IsNextSeasonLocked);
		UserDataHolder.OpenSeason(1);
		next = UserDataHolder.GetNextLevel(0, 19);
		Assert.Equal(1, next.NextSeason);
		Assert.Equal(0, next.NextLevel);
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void WinsInARowAndAFinishedSeasonReportTheirAchievements()
	{
		TestSupport.Start();
		// A lost level starts the streak anew.
		TestSupport.Click("playButton");
		// Waits for the game scene's field before showing the loss windows.
		Assert.True(TestSupport.RunUntil(() => UnityEngine.Object.FindObjectOfType<FieldWindowsHelper>() != null), "no level");
		UnityEngine.Object.FindObjectOfType<FieldWindowsHelper>().ShowLooseWindows();
		string log = TestSupport.Logged(() =>
		{
			for (int level = 0; level < 4; level++)
			{
				UserDataHolder.EndBattle(Win(0, level, 1));
			}
		});
		// Four wins in a row do not reach the streak achievement.
		Assert.DoesNotContain("ACHIEVEMENT_ID_04", log);

		// The fifth win, on level 19, the last of the season, reports ACHIEVEMENT_ID_04 at full
		// progress and ACHIEVEMENT_ID_01 with it.
		log = TestSupport.Logged(() => UserDataHolder.EndBattle(Win(0, 19, 1)));
		Assert.Contains("achievement ACHIEVEMENT_ID_04 progress 100", log);
		Assert.Contains("achievement ACHIEVEMENT_ID_01 progress 100", log);
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void AWatchedAdReportsTheVideoAchievement()
	{
		var app = TestSupport.Start();
		bool? finished = null;
		string log = TestSupport.Logged(() =>
		{
			// The callback's second argument tells whether the ad ran to its end; null means the
			// callback has not come yet.
			app.AdHelper.ShowAd(AdRewardResults.Coins, (results, ok) => finished = ok);
			Assert.True(TestSupport.RunUntil(() => finished != null), "the ad did not end");
		});
		Assert.True(finished);
		Assert.Contains("achievement ACHIEVEMENT_ID_09 +1 steps", log);
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void CoinsSpentReportTheCoinAchievements()
	{
		TestSupport.Start();
		UserDataHolder.Award(new[] { new RewardData(2000) });
		new GameObject("BuyBonusWindow").AddComponent<BuyBonusWindow>();
		TestSupport.Run(TestSupport.Step);

		// A tornado costs 200: 20 steps of ten coins.
		string log = TestSupport.Logged(() => TestSupport.Click("BuyTornadoButton"));
		Assert.Equal(1950, UserDataHolder.GetCoins());
		Assert.Contains("achievement ACHIEVEMENT_ID_11 +20 steps", log);
		Assert.DoesNotContain("ACHIEVEMENT_ID_14", log);
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void ABoughtSalePackReportsTheCoinsItAdds()
	{
		TestSupport.Start();
		int seen = -1;
		// Records the coins at the moment the change event fires.
		UserDataHolder.OnCoinsChanged += () => seen = UserDataHolder.GetCoins();
		OnePF.OpenIAB.PayNextPurchaseForTest();
		new GameObject("ActionWindow").AddComponent<ActionWindow>().Init(PurchaseType.SalePack2);
		TestSupport.Run(TestSupport.Step);

		string log = TestSupport.Logged(() =>
		{
			TestSupport.Click("PurchaseButton");
			TestSupport.Run(1f);
		});
		// 150 plus 2000 from the pack; the event saw the same total, so it fired after the coins
		// were added.
		Assert.Equal(2150, UserDataHolder.GetCoins());
		Assert.Equal(2150, seen);
		Assert.Contains("ACHIEVEMENT_ID_14", log);
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void LanguageWindowsChangeAndSaveTheLanguageAndTextsFollow()
	{
		TestSupport.Start();
		// A text on screen, tagged as its prefab is.
		var label = new GameObject("Label");
		label.tag = "localizedText";
		label.AddComponent<TextMesh>();
		label.AddComponent<TextMeshController>();
		// The label's text comes from this element in the current language.
		label.AddComponent<GUILocalizedText>().Element = LangElement.victoryDialogTitleStart;
		TestSupport.Run(TestSupport.Step);
		LangManager.ChangeLanguage(LangType.EN);
		Assert.Equal("Level {0}", label.GetComponent<TextMesh>().text);

		// The language buttons are named after their language.
		new GameObject("LanguageSelectWindow").AddComponent<LanguageSelectWindow>();
		TestSupport.Run(TestSupport.Step);
		TestSupport.Click("RU");
		// Each of the three language windows both changes the language and saves it in Options.
		Assert.Equal(LangType.RU, UserDataHolder.Options.Language);
		Assert.Equal("Уровень {0}", label.GetComponent<TextMesh>().text);

		new GameObject("MultiLanguageSelectWindow").AddComponent<MultiLanguageSelectWindow>();
		TestSupport.Run(TestSupport.Step);
		TestSupport.Click("DE");
		Assert.Equal(LangType.DE, LangManager.CurrentLanguage);
		Assert.Equal(LangType.DE, UserDataHolder.Options.Language);

		new GameObject("LanguageSelectionWindow").AddComponent<LanguageSelectionWindow>();
		TestSupport.Run(TestSupport.Step);
		TestSupport.Click("_buttonRu");
		Assert.Equal(LangType.RU, LangManager.CurrentLanguage);
		Assert.Equal("Уровень {0}", label.GetComponent<TextMesh>().text);

		// The restart keeps the last choice, Russian, for both the options and the texts.
		TestSupport.Start(freshData: false);
		Assert.Equal(LangType.RU, UserDataHolder.Options.Language);
		Assert.Equal(LangType.RU, LangManager.CurrentLanguage);
		Assert.Equal("Очки: {0}", LangManager.GetText(LangElement.ulw_score));
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void LanguageListShownAgainOpensAtTheCurrentLanguage()
	{
		TestSupport.Start();
		new GameObject("MultiLanguageSelectWindow").AddComponent<MultiLanguageSelectWindow>();
		TestSupport.Run(TestSupport.Step);
		TestSupport.Click("FR");

		// Buttons of 80: FR, the seventh, sits 520 down the list.
		var window = new GameObject("MultiLanguageSelectWindow").AddComponent<MultiLanguageSelectWindow>();
		TestSupport.Run(TestSupport.Step);
		// The list opens scrolled to the chosen language and stays there when the window is hidden
		// and shown again.
		Assert.Equal(520f, window.containerToScroll.transform.localPosition.y);
		window.gameObject.SetActive(false);
		window.gameObject.SetActive(true);
		Assert.Equal(520f, window.containerToScroll.transform.localPosition.y);
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void SettingsTogglesAreSaved()
	{
		TestSupport.Start();
		var panel = new GameObject("SettingsPanel").AddComponent<SettingsPanelController>();
		TestSupport.Run(TestSupport.Step);
		// The lines are inactive while music and sound are on; each press turns one off and shows
		// its line.
		Assert.False(panel.MusicLine.activeSelf);

		TestSupport.Click("MusicButton");
		TestSupport.Click("SoundButton");
		Assert.True(panel.MusicLine.activeSelf);
		Assert.True(panel.SoundLine.activeSelf);
		// The audio source on AppController is muted.
		Assert.True(TestSupport.FindActive("AppController").GetComponent<AudioSource>().mute);

		TestSupport.Start(freshData: false);
		Assert.False(UserDataHolder.Options.Music);
		Assert.False(UserDataHolder.Options.Sound);
		Assert.True(TestSupport.FindActive("AppController").GetComponent<AudioSource>().mute);
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void UnderALocaleWhoseTimesTakeDotsTheSavedTimesAreReadBack()
	{
		var culture = CultureInfo.CurrentCulture;
		// A culture whose times take dots; the previous culture is restored in finally so later
		// tests run under it.
		CultureInfo.CurrentCulture = new CultureInfo("id-ID");
		try
		{
			TestSupport.Start();
			// Saves a request time, written under this culture, that the next start must read
			// back.
			ViralController.ReportLiveRequestSended();
			Assert.False(ViralController.IsCanSendLiveRequest());

			TestSupport.Start(freshData: false);
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<LevelStartWindow>());
			// The request stays blocked after the restart.
			Assert.False(ViralController.IsCanSendLiveRequest());
			Assert.Null(Engine.LastException);
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void ViralQuestCountsLevelsAndLimitsRequests()
	{
		TestSupport.Start();
		for (int level = 0; level < 4; level++)
		{
			UserDataHolder.EndBattle(Win(0, level, 1));
		}
		ViralDataModel.ViralQuestData quest = ViralController.CheckViralQuest();
		// Four levels counted, not enough for the levels part of the quest.
		Assert.Equal(4, quest.LevelsCount);
		Assert.False(quest.Levels);
		Assert.False(quest.AlreadyCompleted);

		ViralController.ReportCountFriendsInGame(3);
		ViralController.Report3FriendsInGame();
		Assert.True(ViralController.CheckViralQuest().Friends);
		ViralController.SelectHelperFriends(new List<SocialProfile> { new SocialProfile { Uid = "friend1" } });
		// Helper 0 is the mermaid; the chosen friend follows at 1.
		Assert.Equal(ViralController.MERMAID_HELPER, ViralController.GetFirendHelper(0));

		// Each request may be sent once: after sending, it is no longer allowed.
		Assert.True(ViralController.IsCanSendLiveRequest());
		ViralController.ReportLiveRequestSended();
		Assert.True(ViralController.IsCanSendStepsRequest());
		ViralController.ReportStepsRequestSended();
		Assert.False(ViralController.IsCanSendStepsRequest());
		ViralController.ReportQuestRewardToken();

		TestSupport.Start(freshData: false);
		Assert.False(ViralController.IsCanSendLiveRequest());
		// Once the reward is taken, the quest stays completed across the restart.
		Assert.True(ViralController.CheckViralQuest().AlreadyCompleted);
		Assert.Equal("friend1", ViralController.GetFirendHelper(1));
		Assert.Null(Engine.LastException);
	}
}
