// Window jobs through WindowsController as the game opens them: the map's level start window,
// the info, buy-lives and lose windows, the reward and win windows, and the windows that only the
// host's "open" places.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class WindowsTests
{
	/// <summary>
	/// The text of each TextMesh under the window in child order, with empty ones dropped; other
	/// tests compare these arrays in order.
	/// </summary>
	internal static string[] Texts(Component window)
	{
		return window.GetComponentsInChildren<TextMesh>().Select(t => t.text).Where(t => !string.IsNullOrEmpty(t)).ToArray();
	}

	internal static bool IsOpen(Component window)
	{
		// A null window or one inactive in the hierarchy counts as closed.
		return window != null && window.gameObject.activeInHierarchy;
	}

	/// <summary>Places a window as the host's "open" does, as Unity instantiates its prefab.</summary>
	private static T Place<T>() where T : BaseWindow
	{
		// The GameObject is named after the type, and WindowsController takes no part in placing
		// it.
		return new GameObject(typeof(T).Name).AddComponent<T>();
	}

	[Fact]
	public void MapShowsTheLevelStartWindowAndPlayStartsTheLevel()
	{
		var app = TestSupport.Start();
		var window = UnityEngine.Object.FindObjectOfType<LevelStartWindow>();
		Assert.True(IsOpen(window));
		// Level index 0 is shown as number 1 in the title, and the score line starts at 0.
		Assert.Contains(string.Format(LangManager.GetText(LangElement.victoryDialogTitleStart), 1), Texts(window));
		Assert.Contains(string.Format(LangManager.GetText(LangElement.ulw_score), 0), Texts(window));
		// The goal is the first task of season 0, level 0 with a count above zero, and its sprite
		// must be on the first task slot.
		var goal = app.LoadLevel(0, 0).tasks.First(t => t.Value > 0).Key;
		Assert.Equal(TaskParticlesController.GetSpriteName(goal), window.taskSpritesGO[0].GetComponent<tk2dSprite>().CurrentSprite.name);
		Assert.True(app.WindowsController.Shadow.activeSelf);

		TestSupport.Click("playButton");
		Assert.True(TestSupport.RunUntil(() => SceneManager.GetActiveScene().name == "game"));
		// Starting the level takes one life from a fresh player, leaving 4.
		Assert.Equal(4, UserDataHolder.GetLives());
		Assert.False(IsOpen(window));
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void LevelStartCloseButtonClosesIt()
	{
		var app = TestSupport.Start();
		var window = UnityEngine.Object.FindObjectOfType<LevelStartWindow>();
		TestSupport.Click("TakeButton");
		TestSupport.Click("OkButton");
		TestSupport.Click("CloseButton");
		// Close hides the window and its shadow, and the map scene stays.
		Assert.False(IsOpen(window));
		Assert.False(app.WindowsController.Shadow.activeSelf);
		Assert.Equal("map", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void InfoWindowShowsItsMessageAndOkClosesIt()
	{
		var app = TestSupport.Start();
		// ShowWindow returns the base window type, which is cast here; Init fills it with the
		// header and message texts.
		var window = app.WindowsController.ShowWindow(WindowType.Info) as InfoWindow;
		window.Init(LangElement.NoInternetHeader, LangElement.NoInternetMessage);
		TestSupport.Run(TestSupport.Step);
		Assert.True(app.WindowsController.IsWindowTypeActive(WindowType.Info));
		Assert.Contains(LangManager.GetText(LangElement.NoInternetMessage), Texts(window));

		TestSupport.Click("OkButton");
		Assert.False(IsOpen(window));
		Assert.False(app.WindowsController.IsWindowTypeActive(WindowType.Info));
	}

	[Fact]
	public void BuyLivesSaysTheCoinsAreTooFew()
	{
		var app = TestSupport.Start();
		var window = app.WindowsController.ShowWindow(WindowType.BuyLives) as BuyLivesWindow;
		bool closed = false;
		window.Init(BuyLivesReason.Retry, () => closed = true);
		TestSupport.Run(TestSupport.Step);

		// A fresh player has 150 coins, which is too few: the callback is not called, the window
		// stays, coins are unchanged and the message is shown.
		TestSupport.Click("BuyButton");
		Assert.False(closed);
		Assert.True(IsOpen(window));
		Assert.Equal(150, UserDataHolder.GetCoins());
		Assert.Contains(LangManager.GetText(LangElement.NotEnoughCoinsMessage), Texts(window));
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void LoseWindowReplayWithoutLivesOpensBuyLives()
	{
		var app = TestSupport.Start();
		for (int i = 0; i < 5; i++)
		{
			UserDataHolder.StartBattle();
		}
		// Five StartBattle calls from a fresh start leave 0 lives.
		Assert.Equal(0, UserDataHolder.GetLives());
		var loose = app.WindowsController.ShowWindow<LooseWindow>(WindowType.LooseLevel);
		bool? replay = null;
		loose.AddCallback(r => replay = r, true);
		TestSupport.Run(TestSupport.Step);

		// Replay with no lives opens the buy-lives window over the lose window.
		TestSupport.Click("ReplayButton");
		Assert.True(app.WindowsController.IsWindowTypeActive(WindowType.BuyLives));
		Assert.True(IsOpen(loose));
		// Click takes the last active CloseButton, here the buy-lives one; closing it sends no
		// replay answer and keeps the lose window open.
		TestSupport.Click("CloseButton");
		Assert.Null(replay);
		Assert.True(IsOpen(loose));
		// Back answers false to the callback.
		TestSupport.Click("BackButton");
		Assert.False(replay);
	}

	[Fact]
	public void RewardWindowShowsTheCoinsGiven()
	{
		var app = TestSupport.Start();
		var window = app.WindowsController.ShowWindow(WindowType.Reward) as RewardWindow;
		bool closed = false;
		window.Init(new RewardData(700, false), () => closed = true);
		TestSupport.Run(TestSupport.Step);
		// The 700 coins are shown as +700, and OK calls the close callback and hides the window.
		Assert.Contains("+700", Texts(window));

		TestSupport.Click("OkButton");
		Assert.True(closed);
		Assert.False(IsOpen(window));
	}

	[Fact]
	public void WinWindowShowsScoreAndStarsAndContinues()
	{
		var app = TestSupport.Start();
		// A win with 2 stars and 1234 points; the score line and exactly two active stars must
		// show it.
		var result = new EndBattleResult { levelWinData = new LevelEndData { IsWin = true, Season = 0, LevelNumber = 0, Stars = 2, Points = 1234 } };
		var window = app.WindowsController.ShowWindow<WinLevelWindow>(WindowType.WinLevel);
		window.Init(result);
		bool next = false;
		window.AddCallback(r => next = r);
		TestSupport.Run(TestSupport.Step);
		Assert.Contains(string.Format(LangManager.GetText(LangElement.ulw_score), 1234), Texts(window));
		Assert.Equal(2, window.Stars.Count(s => s.gameObject.activeSelf));

		TestSupport.Click("ContinueButton");
		// Continue answers true and closes the window.
		Assert.True(next);
		Assert.False(IsOpen(window));
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void OpenOnlyWindowsOpenAndTheirCloseButtonsCloseThem()
	{
		TestSupport.Start();
		var bag = Place<MapBagHintWindow>();
		bag.Init(false, "7/12", 0, 0);
		TestSupport.Run(TestSupport.Step);
		// The text passed to Init, 7/12, appears among the window's texts.
		Assert.Contains("7/12", Texts(bag));
		TestSupport.Click("CloseButton");
		Assert.False(IsOpen(bag));

		var flower = Place<FlowerEventInfoWindow>();
		flower.Init(0);
		TestSupport.Run(TestSupport.Step);
		TestSupport.Click("CloseButton");
		Assert.False(IsOpen(flower));

		var market = Place<ActionFarmersMarketWindow>();
		TestSupport.Run(TestSupport.Step);
		TestSupport.Click("CloseButton");
		Assert.False(IsOpen(market));

		var cross = Place<CrossPromoWindow>();
		cross.Init(null);
		TestSupport.Run(TestSupport.Step);
		// This window's button is named closeButton in lowercase, and Click matches names exactly.
		TestSupport.Click("closeButton");
		Assert.False(IsOpen(cross));
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void CheckBoxSetUpAgainAsksOnceAndFlipsItsMark()
	{
		TestSupport.Start();
		var box = new GameObject("CheckBox").AddComponent<CheckBoxWithButtonUI>();
		TestSupport.Run(TestSupport.Step);
		int asked = 0;
		box.Initialise(false, "Music", on => asked++);
		// Initialised twice with the same arguments; the callback that the second call returns is
		// kept.
		var done = box.Initialise(false, "Music", on => asked++);

		TestSupport.Click("_mainButton");
		// One press asks only once, though two handlers were supplied.
		Assert.Equal(1, asked);
		// Answering true turns the check mark on.
		done(true);
		Assert.True(box.transform.Find("_checkMark").gameObject.activeSelf);
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void BuyLivesVideoGivesALife()
	{
		var app = TestSupport.Start();
		for (int i = 0; i < 5; i++)
		{
			UserDataHolder.StartBattle();
		}
		var window = app.WindowsController.ShowWindow<BuyLivesWindow>(WindowType.BuyLives);
		bool closed = false;
		window.Init(BuyLivesReason.Retry, () => closed = true);
		TestSupport.Run(TestSupport.Step);

		// Video, then Ad: the window closes only after the ad ends, and ending it gives one life
		// where there were none.
		TestSupport.Click("VideoButton");
		TestSupport.Click("AdButton");
		Assert.True(TestSupport.RunUntil(() => closed), "the ad did not end");
		Assert.Equal(1, UserDataHolder.GetLives());
		Assert.False(IsOpen(window));
		Assert.Null(Engine.LastException);
	}
}
