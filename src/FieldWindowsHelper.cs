/*
 * Runs the windows shown around a level as a queue of actions in a WindowsSequenceHolder. Each
 * queued action either opens a window and hands it ShowNextWindow as its close callback, or
 * records something for the map scene and calls ShowNextWindow at once, so the queue advances one
 * step per callback. Victory queues its windows and ends by loading the map; defeat and exit open
 * the lose window directly. Awake caches the current season, level and controllers from
 * AppController.
 */
using System;
using UnityEngine;

public class FieldWindowsHelper : MonoBehaviour
{
	private EndBattleResult _endBattleResult;
	/// <summary>
	/// Consumed front to back by ShowNextWindow; an empty queue makes it do nothing.
	/// </summary>
	private WindowsSequenceHolder _holder;
	private WindowsController _windowsController;
	private bool _isGameNextScene;
	private SocialWorker _socialWorker;
	private int _level;
	private int _season;
	[SerializeField]
	private GameObject[] _hideOnWinWindowOpened;
	private bool crosspromoStatisticWinOrLoose;

	private void Awake()
	{
		Init();
	}

	private void Init()
	{
		_windowsController = AppController.GetInstance().WindowsController;
		_holder = new WindowsSequenceHolder();
		_socialWorker = AppController.GetInstance().SocialWorker;
		_level = AppController.GetInstance().currentLevel;
		_season = AppController.GetInstance().currentSeason;
	}

	public void ShowStartWindows()
	{
		_holder.AddItem(() => { ShowGameChangesWindow(GameChangesInfoWindow.Type.AcornToStone); });

		ShowNextWindow();
	}

	/// <summary>
	/// Order matters: the redirect steps pass straight on, the win and rate windows wait for their
	/// callbacks, and the final step always loads the map.
	/// </summary>
	public void ShowVictoryWindows(EndBattleResult endBattleResult)
	{
		UserDataHolder.ResetPricesOfTroubles();
		UserDataHolder.PlayerWonLastTime = true;

		_endBattleResult = endBattleResult;

		_holder.AddItem(ShowChampionWindow);
		_holder.AddItem(ShowTreasureWindow);
		_holder.AddItem(ShowActionWindow);
		_holder.AddItem(ShowWinWindow);
		_holder.AddItem(ShowItemFoundWindow);
		_holder.AddItem(ShowAppRateWindow);
		_holder.AddItem(() => FinalLoad(false));

		HideObjects();
		ShowNextWindow();
	}

	private void HideObjects()
	{
		foreach (var item in _hideOnWinWindowOpened)
		{
			item.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the acorn-to-stone notice only when the level has no tutorial, the acorn tutorial is
	/// passed for the player's opened level, the field still has acorns and the notice is not yet
	/// consumed; every other branch moves straight to the next window.
	/// </summary>
	private void ShowGameChangesWindow(GameChangesInfoWindow.Type type)
	{
		FieldTutorialsContoller tc = FindObjectOfType<FieldTutorialsContoller>();
		FieldController fc = FindObjectOfType<FieldController>();
		OpenedLevelData data = UserDataHolder.GetOpenedLevel();

		if (fc != null && tc != null &&
			!tc.GetTutorialExists())
		{
			if (type == GameChangesInfoWindow.Type.AcornToStone && tc.IsTutorialPassed(FieldTutorialType.Acorn, data.OpenedSeason, data.OpenedLevel) &&
				fc.GetTileCount(ItemType.Acorn) > 0 && !UserDataHolder.InfoAcornToStonePassed())
			{
				// Marks the notice as seen before the window opens.
				UserDataHolder.InfoAcornToStoneConsume();
				GameChangesInfoWindow window = AppController.GetInstance().WindowsController.ShowWindow<GameChangesInfoWindow>(WindowType.GameChangesInfo);
				window.Init(type, ShowNextWindow);
			}
			else
			{
				ShowNextWindow();
			}
		}
		else
		{
			ShowNextWindow();
		}
	}

	private void ShowAppRateWindow()
	{
		if (UserDataHolder.IsCanShowRateWindow())
		{
			RateWindow window = AppController.GetInstance().WindowsController.ShowWindow<RateWindow>(WindowType.Rate);
			window.Init(ShowNextWindow);
			return;
		}

		ShowNextWindow();
	}

	/// <summary>
	/// Resets the win streak; defeat selects the lose cross-promo placement, otherwise the exit
	/// one.
	/// </summary>
	public void ShowLooseWindows(bool defeat = false)
	{
		UserDataHolder.ResetPricesOfTroubles();
		UserDataHolder.ResetLevelWinStreak();

		LooseWindow wnd = _windowsController.ShowWindow<LooseWindow>(WindowType.LooseLevel);
		wnd.AddCallback(FinalLoad, defeat);
		CrossPromoHelper.SelectAndShowCrossPromo(defeat ? CrossPromoDocking.LoseGame : CrossPromoDocking.ExitGame);
	}

	public void ShowEndMovesWindow(int stepsPrice, int stepsCount, int purchaseCount, Action<EndMovesWindowResut> callback)
	{
		EndMovesWindow wnd = _windowsController.ShowWindow<EndMovesWindow>(WindowType.EndMoves);
		wnd.Init(LooseReason.Steps, stepsPrice, stepsCount, purchaseCount, callback);
	}

	private void ShowNextWindow()
	{
		Action action = _holder.GetNextItem();
		if (action != null)
		{
			action();
		}
	}

	/// <summary>
	/// Only a confirmed exit flags the replay statistic and goes through the lose windows.
	/// </summary>
	public void ShowExitLevelWindow()
	{
		ExitWindow wnd = _windowsController.ShowWindow<ExitWindow>(WindowType.LevelExit);
		wnd.Init(exitConfirm =>
		{
			if (exitConfirm)
			{
				UserDataHolder.statisticsPlayerReplay = true;
				ShowLooseWindows();
			}
		});
	}

	private void ShowChampionWindow()
	{
		GameToMapWindowsRedirect.SetShowChampionshipWindow(this._endBattleResult, this._season, this._level);
		ShowNextWindow();
	}

	private void ShowTreasureWindow()
	{
		GameToMapWindowsRedirect.SetShowTreasureWindow(this._endBattleResult.GetOpenedBagIndex(), this._endBattleResult);
		ShowNextWindow();
	}

	private void ShowItemFoundWindow()
	{
		GameToMapWindowsRedirect.SetShowItemFoundWindow(_endBattleResult);
		ShowNextWindow();
	}

	private void ShowActionWindow()
	{
		SaleDataHolder.TryShowSaleWindow(false);
		ShowNextWindow();
	}

	/// <summary>
	/// Unlike the redirect steps, waits for the win window's callback before continuing.
	/// </summary>
	private void ShowWinWindow()
	{
		WinLevelWindow wnd = _windowsController.ShowWindow<WinLevelWindow>(WindowType.WinLevel);
		wnd.Init(_endBattleResult);
		wnd.AddCallback(result => {

			ShowNextWindow();
		});
	}

	/// <summary>
	/// The victory queue always passes false, so it ends on the map.
	/// </summary>
	private void FinalLoad(bool isGameNextScene)
	{
		if (isGameNextScene)
		{
			LoadGame();
		}
		else
		{
			LoadMap();
		}
	}

	private void LoadMap()
	{
		AppController.GetInstance().LoadSceneAsync("map");
	}

	/// <summary>
	/// Counts an attempt and starts the battle before the game scene loads.
	/// </summary>
	private void LoadGame()
	{
		SendPlayButtonAnalytics();
		UserDataHolder.IncreaseAttemtps();

		UserDataHolder.StartBattle();
		AppController.GetInstance().AdHelper.ReportSessionStarted();
		AppController.GetInstance().LoadSceneAsync("game");
	}

	/// <summary>
	/// Sends only for a level played before, labelled by whether the player left via exit or lost.
	/// </summary>
	private void SendPlayButtonAnalytics()
	{
		AppController appController = AppController.GetInstance();

		if (!UserDataHolder.IsLevelPlayedBefore(appController.currentSeason, appController.currentLevel))
		{
			return;
		}

		AnalyticsEvent e = new AnalyticsEvent();
		e.event_name = "replay game";
		e.event_category = "click start game";
		if (UserDataHolder.statisticsPlayerReplay)
		{
			e.event_label = "replay after level exit";
		}
		else
		{
			e.event_label = "replay after lose game";
		}
		e.screen = "level start";
		e.event_id = "2.3";
		// Counts this attempt on top of the stored ones; value5 makes the season one-based.
		e.event_count = UserDataHolder.GetLevelAttempt(appController.currentSeason, appController.currentLevel) + 1;
		e.value2 = UserDataHolder.IsLevelPassed(appController.currentSeason, appController.currentLevel) ? 1 : 0;
		e.value5 = appController.currentSeason + 1;
		e.level = AppController.GetInstance().GetCurrentReadableLevelNubmer();

		appController.AnalyticsSender.SendEvent(e);
	}
}
