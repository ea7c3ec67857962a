// Event jobs as the game joins them, with the flower event and cross promotion stand-in servers on
// the configured ports: the flower event moves on with won levels (none after its end) and pays its
// checkpoint; a watched ad gives its reward, moves at the end of a level's moves; a lost level shows
// the cross promotion, each banner once a day, and one asked for before its banner list came loads
// once the server answers.
using System;
using System.IO;
using System.Linq;
using FlowerEvent;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit creates a new instance for every test, so this constructor starts both servers before each
/// test and Dispose stops them after it. The ports come from the game's own Configuration.json, so
/// the game's requests reach these servers.
/// </summary>
public class EventsTests : IDisposable
{
	/// <summary>
	/// Kept as a field so that a test can stop a server and start it again on the same port.
	/// </summary>
	private readonly int _flowerEventPort;
	private readonly int _crossPromoPort;

	public EventsTests()
	{
		// The configuration is read from the Resources folder next to the test binaries. If either
		// URL entry is not an absolute URI, the Uri constructor throws and every test in the class
		// fails here.
		var config = new JsonObject.JSON(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Configuration.json")));
		_flowerEventPort = new Uri(config.ToString("flower_event_url")).Port;
		Servers.FlowerEventServer.Start(_flowerEventPort);
		_crossPromoPort = new Uri(config.ToString("cross_promo_url")).Port;
		Servers.CrossPromoServer.Start(_crossPromoPort);
	}

	/// <summary>
	/// xUnit calls this after each test even when the test fails, so a server left running cannot
	/// hold its port against the next test.
	/// </summary>
	public void Dispose()
	{
		Servers.FlowerEventServer.Stop();
		Servers.CrossPromoServer.Stop();
	}

	/// <summary>
	/// Ends a battle as a three-star win in season 0 with a fixed score. The caller picks the level
	/// number, so passing a number that was already won plays that level again instead of winning a
	/// new one.
	/// </summary>
	private static EndBattleResult WinNewLevel(int level)
	{
		return UserDataHolder.EndBattle(new LevelEndData { IsWin = true, Season = 0, LevelNumber = level, Stars = 3, Points = 30000 });
	}

	private static bool IsShown(string name)
	{
		return TestSupport.FindActive(name) != null;
	}

	[Fact]
	public void FlowerEventMovesOnWithWonLevelsAndPaysTheCheckpoint()
	{
		var app = TestSupport.Start();
		// The server's event has a week left; the event opens after level 10.
		Assert.True(TestSupport.RunUntil(() => FlowerEventController.Instance.GetTimeLeft().TotalDays > 6), "no running event");
		// Puts the player at level 12, so the event is open before any win is counted.
		UserDataHolder.Cheat(12);
		Assert.True(FlowerEventController.Instance.IsEventAvailable);
		var firstCheckpoint = FlowerEventController.Instance.GetCheckpointsInfo()[0];
		int pitchforks = UserDataHolder.GetBonus(BonusTypes.SingleTile);
		Assert.False(UserDataHolder.GetLocalUnlimUnlimStatus());

		// Wins new levels 12 up to one short of the checkpoint. With a checkpoint level of 5, i
		// runs 1..4 and levels 12, 13, 14 and 15 are won, and the pitchfork count must not have
		// moved yet.
		for (int i = 1; i < firstCheckpoint.level; i++)
		{
			WinNewLevel(11 + i);
		}
		Assert.Equal(pitchforks, UserDataHolder.GetBonus(BonusTypes.SingleTile));

		// This is the checkpoint's own win. With level 5 it is level 16, the fifth new win, and
		// the SingleTile bonus grows by the checkpoint's Pitchfork reward.
		var result = WinNewLevel(11 + firstCheckpoint.level);
		Assert.Equal(pitchforks + firstCheckpoint.rewards[FlowerEventRewardType.Pitchfork], UserDataHolder.GetBonus(BonusTypes.SingleTile));
		// The same checkpoint also turns on the local unlimited status, which was checked to be
		// off before the wins.
		Assert.True(UserDataHolder.GetLocalUnlimUnlimStatus(), "no unlimited time");

		// The win window's flower panel plays the progress, then the checkpoint's chest opens.
		app.WindowsController.ShowWindow<WinLevelWindow>(WindowType.WinLevel).Init(result);
		// The chest button appears only after the panel's progress has played, so frames are run
		// until it is found active.
		Assert.True(TestSupport.RunUntil(() => IsShown("openChestButton")), "no chest window");
		Assert.False(IsShown("getRewardButton"));
		TestSupport.Click("openChestButton");
		Assert.True(TestSupport.RunUntil(() => IsShown("getRewardButton")), "the chest did not open");
		TestSupport.Click("getRewardButton");
		Assert.False(IsShown("getRewardButton"));

		// A level won again does not move the event on.
		WinNewLevel(11 + firstCheckpoint.level);
		// Same count as after the checkpoint: level 16 was won once already, so winning it again
		// pays nothing.
		Assert.Equal(pitchforks + firstCheckpoint.rewards[FlowerEventRewardType.Pitchfork], UserDataHolder.GetBonus(BonusTypes.SingleTile));
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void LevelsWonAfterTheFlowerEventEndedDoNotMoveItOn()
	{
		// The next start finds the event with 3 seconds left; the clock passes its end while no frame
		// runs the game's timer.
		TestSupport.Start();
		// Restarts the flower event server on the same port with a four-second span. The stopwatch
		// starts at that moment, so the sleep below is measured from the restart.
		Servers.FlowerEventServer.Start(_flowerEventPort, TimeSpan.FromSeconds(4));
		var clock = System.Diagnostics.Stopwatch.StartNew();
		// freshData false keeps the saved data of the first start, so this second start is the one
		// that finds the shortened event.
		TestSupport.Start(freshData: false);
		// Less than four seconds left shows that the answer of the restarted server has arrived.
		Assert.True(TestSupport.RunUntil(() => FlowerEventController.Instance.GetTimeLeft().TotalSeconds < 4), "no event answer");
		UserDataHolder.Cheat(12);
		int pitchforks = UserDataHolder.GetBonus(BonusTypes.SingleTile);
		// Sleeps until about 4.3 s after the restart, past the event's end, while no frame runs.
		// If 1,200 ms have already passed, it sleeps 3,100 ms. If more than 4,300 ms have passed,
		// Math.Max gives 0.
		System.Threading.Thread.Sleep(Math.Max(0, 4300 - (int)clock.ElapsedMilliseconds));

		// Wins one new level more than the first test needed to reach the checkpoint, starting at
		// 12, and still none of them may pay pitchforks.
		for (int i = 0; i < FlowerEventController.Instance.GetCheckpointsInfo()[0].level; i++)
		{
			WinNewLevel(12 + i);
		}
		Assert.Equal(pitchforks, UserDataHolder.GetBonus(BonusTypes.SingleTile));
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void LastFlowerCheckpointChestGivesOutAllItsRewardsAndCloses()
	{
		var app = TestSupport.Start();
		var checkpoints = FlowerEventController.Instance.GetCheckpointsInfo();
		// Opens the reward window straight at the last checkpoint's index, with no wins played.
		var window = app.WindowsController.ShowWindow<FlowerEventRewardWindow>(WindowType.FlowerEventReward);
		window.Init(checkpoints.Length - 1);
		// One frame step lets the window set itself up before its button is clicked.
		TestSupport.Run(TestSupport.Step);

		TestSupport.Click("openChestButton");
		Assert.True(TestSupport.RunUntil(() => IsShown("getRewardButton")), "the chest did not open");
		// The number of active reward nodes must match the number of rewards in the last
		// checkpoint.
		Assert.Equal(checkpoints.Last().rewards.Count, window.rewardNodes.Count(n => n.gameObject.activeInHierarchy));
		TestSupport.Click("getRewardButton");
		Assert.False(IsShown("getRewardButton"));
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void FlowerCheckpointChestShowsItsCoins()
	{
		var app = TestSupport.Start();
		// A checkpoint paying coins, a reward that the checkpoint reader takes.
		FlowerEventController.Instance.GetCheckpointsInfo()[0] = new FlowerEventCheckpointInfo(
			new JsonObject.JSON("{\"level\":5,\"rewards\":[{\"name\":\"coins\",\"count\":500},{\"name\":\"pitchfork\",\"count\":1}]}"));
		var window = app.WindowsController.ShowWindow<FlowerEventRewardWindow>(WindowType.FlowerEventReward);
		// Index 0 is the checkpoint just replaced above, with 500 coins and one pitchfork.
		window.Init(0);
		TestSupport.Run(TestSupport.Step);

		TestSupport.Click("openChestButton");
		Assert.True(TestSupport.RunUntil(() => IsShown("getRewardButton")), "the chest did not open");
		// The window's only text is the coin count; the pitchfork reward shows no count.
		Assert.Equal(new[] { "500" }, WindowsTests.Texts(window));
		// The first two reward nodes show the two rewards in the order of the JSON list: coins
		// first, then pitchfork.
		Assert.Equal(new[] { "reward_coins", "reward_pitchfork" }, window.rewardNodes.Take(2).Select(n => n.GetComponentsInChildren<tk2dSprite>()[0].CurrentSprite.name));
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void WatchedAdGivesCoins()
	{
		TestSupport.Start();
		int coins = UserDataHolder.GetCoins();
		// A nullable value, so that null means the callback has not been called yet; RunUntil
		// below waits on it.
		AdRewardResults? rewarded = null;
		bool finished = false;

		// The callback records which reward was given and whether the ad finished.
		new GameObject("AdWindowController").AddComponent<AdWindowController>().Init(AdRewardResults.Coins, (result, ok) => { rewarded = result; finished = ok; });
		TestSupport.Run(TestSupport.Step);
		TestSupport.Click("AdButton");
		// Right after the click the coins are unchanged: the reward comes only when the ad ends in
		// later frames.
		Assert.Equal(coins, UserDataHolder.GetCoins());

		Assert.True(TestSupport.RunUntil(() => rewarded != null), "the ad did not end");
		Assert.True(finished);
		Assert.Equal(AdRewardResults.Coins, rewarded);
		// A coin reward adds 50 coins.
		Assert.Equal(coins + 50, UserDataHolder.GetCoins());
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void EndMovesVideoGivesMovesAndTheLevelGoesOn()
	{
		TestSupport.Start();
		TestSupport.Click("playButton");
		// playButton starts a level. The test waits for the field to exist, then runs half a
		// second so the field can set itself up.
		Assert.True(TestSupport.RunUntil(() => UnityEngine.Object.FindObjectOfType<FieldController>() != null));
		TestSupport.Run(0.5f);
		var field = UnityEngine.Object.FindObjectOfType<FieldController>();
		// Spends every move through ReportMoveEaten. OnTurnFinished then ends the turn with no
		// moves left, and the end-moves window must already be shown, with no frames run.
		while (field.TaskController.GetCurrentMoves() > 0)
		{
			field.TaskController.ReportMoveEaten();
		}
		field.TaskController.OnTurnFinished();
		Assert.True(IsShown("EndMovesWindow"));

		// VideoButton on the end-moves window brings up the ad, and AdButton watches it.
		TestSupport.Click("VideoButton");
		TestSupport.Click("AdButton");
		Assert.True(TestSupport.RunUntil(() => !IsShown("EndMovesWindow")), "the ad did not end");
		// The video adds three moves, the window closes, and the field takes input again.
		Assert.Equal(3, field.TaskController.GetCurrentMoves());
		Assert.False(field.GetInputLockedState());
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void AfterLevel15ALostLevelShowsTheCrossPromoWhosePlayOpensTheBanner()
	{
		TestSupport.Start();
		UserDataHolder.Cheat(15);
		// The banner must be loaded before the level starts, so the loss can show it. Its url and
		// bundle are saved to compare with what comes next.
		Assert.True(TestSupport.RunUntil(() => CrossPromo.Instance.TextureAvailible), "no banner");
		string url = CrossPromo.Instance.Url;
		string bundle = CrossPromo.Instance.BundleId;
		TestSupport.Click("playButton");
		Assert.True(TestSupport.RunUntil(() => UnityEngine.Object.FindObjectOfType<FieldWindowsHelper>() != null));

		UnityEngine.Object.FindObjectOfType<FieldWindowsHelper>().ShowLooseWindows(true);
		Assert.True(IsShown("CrossPromoWindow"));
		Assert.True(IsShown("LooseWindow"));
		// The other banner is cached while this one shows.
		Assert.True(TestSupport.RunUntil(() => CrossPromo.Instance.TextureAvailible));
		Assert.NotEqual(bundle, CrossPromo.Instance.BundleId);
		TestSupport.Click("playButton");
		// The click opens the url of the banner that was shown, not the url of the one cached
		// afterwards.
		Assert.Equal(new[] { url }, Application.OpenedUrls);
		Assert.False(IsShown("CrossPromoWindow"));
		Assert.Null(Engine.LastException);
	}

	/// <summary>Starts the game on the same data and shows the cross promotion once it has a banner.</summary>
	private static string ShowCrossPromo(bool freshData)
	{
		// The first call starts on fresh data and later calls keep it, so the record of banners
		// already shown today carries over from call to call.
		TestSupport.Start(freshData);
		// Waits for either a banner or the word that none is left today; in the second case the
		// method returns null and shows nothing.
		Assert.True(TestSupport.RunUntil(() => CrossPromo.Instance.TextureAvailible || CrossPromo.Instance.NoMoreToday), "no banner answer");
		if (CrossPromo.Instance.NoMoreToday)
		{
			return null;
		}
		new GameObject("CrossPromoWindow").AddComponent<CrossPromoWindow>().Init(null);
		TestSupport.Run(TestSupport.Step);
		// The bundle of the banner now shown, used by the caller to tell banners apart.
		return CrossPromo.Instance.BundleId;
	}

	[Fact]
	public void EachCrossPromoBannerIsShownOnceADay()
	{
		// Three starts on the same day: the first two must show two different banners, and by the
		// third none is left.
		string first = ShowCrossPromo(true);
		string second = ShowCrossPromo(false);
		string third = ShowCrossPromo(false);

		Assert.NotNull(first);
		Assert.NotNull(second);
		Assert.NotEqual(first, second);
		Assert.Null(third);
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void CrossPromoAskedForBeforeItsBannerListCameLoadsItsBannerOnceTheServerAnswers()
	{
		// The server is stopped before the game starts, so the banner list cannot arrive. The
		// window opened during the two seconds that follow must raise nothing and load no banner.
		Servers.CrossPromoServer.Stop();
		TestSupport.Start();
		new GameObject("CrossPromoWindow").AddComponent<CrossPromoWindow>().Init(null);
		TestSupport.Run(2f);
		Assert.Null(Engine.LastException);
		Assert.False(CrossPromo.Instance.TextureAvailible);

		// Once the server is back, a second window asks again and its banner must load.
		Servers.CrossPromoServer.Start(_crossPromoPort);
		new GameObject("CrossPromoWindow").AddComponent<CrossPromoWindow>().Init(null);
		Assert.True(TestSupport.RunUntil(() => CrossPromo.Instance.TextureAvailible), "no banner");
		Assert.Null(Engine.LastException);
	}
}
