/*
 * Holds the player's saved progress, wallet, lives and tutorial flags in static state, plus
 * counters and flags that last only for the session. LoadUserData reads a UserData record through
 * PlayerPrefsSaver, then rebuilds bag flags, the daily gift, lives and the install version. Most
 * mutators change a field and then call WriteUserData, which writes the whole record back. Coin
 * changes are reported through FireOnCoinsChangedEvent, which raises OnCoinsChanged and checks the
 * coin achievements. Unlimited-lives time is kept as a stored balance of seconds, checked against
 * UTC timestamps. Most members read _userData without a null check, so LoadUserData must run
 * before them.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Assets.Sources.Sheets.GUI;
using FlowerEvent;
using GooglePlayGames;
using UnityEngine;
using ServerDataModel;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;
using GooglePlayGames.BasicApi;
using System;
using UM;

public class UserDataHolder
{
	/// <summary>
	/// Raised by FireOnCoinsChangedEvent after any reported coin change, before the coin
	/// achievements are checked.
	/// </summary>
	public static event Action OnCoinsChanged;
	/// <summary>
	/// Raised once per IncreaseTimers call, before the unlimited-lives balance is reduced.
	/// </summary>
	public static event Action OnTimersChanged;
	/// <summary>
	/// Raised after a purchase or award adds unlimited-lives time, once
	/// UpdateLocalUnlimActionPurchase has saved the new balance.
	/// </summary>
	public static event Action PlayerUnlimChanged;
	/// <summary>
	/// Null until LoadUserData runs. GetLives, GetCoins, GetBonus and GetStarsForSeason return 0
	/// while it is null; the other members dereference it directly and throw a
	/// NullReferenceException.
	/// </summary>
	private static UserData _userData;
	public static UserOptions Options;
	/// <summary>
	/// Seconds counted toward the next life. CalcualteLives sets it and IncreaseTimer advances it;
	/// it reads 1800 when lives are full.
	/// </summary>
	private static float _timer;
	/// <summary>
	/// The life count taken by StartBattle before it deducts a life, and raised by CalcualteLives
	/// with the same refill, capped at 5.
	/// </summary>
	private static int _fakeLives;
	private static int _unlimitedTime;
	public static int PreviousSeason = -1;
	private static bool _isUnlimitedEnabled;
	private static bool _firstOffer;
	public static Vector3 PreviousMapPosition;
	private static bool _secondOffer;
	private static bool _vipOffer;
	private static float _offerTimer;
	private static int _offerSessionCounter;
	private static bool _isTimeReady;
	/// <summary>
	/// IsCanShowOfferWindow is true only when this is exactly 3.
	/// </summary>
	private static int _offerGamesCount;
	/// <summary>
	/// Advanced by every IsCanShowRateWindow call and never saved, so it counts calls within one
	/// run of the app.
	/// </summary>
	public static int gameSessionCounter = 0;
	public static bool gameLaunchForPayWall = false;
	public static bool firstLevelPassed = false;
	public static AuthWindowDocking loginReason;
	public static bool authWindowWasForcedExit;
	private static bool playerGotSupertile = false;
	private static bool _playerWonLastTime;
	private static bool _playerQuitFromLevel;
	private static bool _playerOrderAutoLaunchLevel;
	private static bool _playerOpenMapFromLevel;
	public static int seasonFromCollection;
	public static bool ingameReplayButtonTimes = false;
	public static int openedSeason = 0;
	public static int lastOpenedSeason = 0;
	public static int lastOpenedLevel = 1;
	public static int sameLevelPlayedTimes = 0;

	/// <summary>
	/// Set to the price computed by the last TryToConsumeBribeForExplosives call, even when the
	/// player could not pay.
	/// </summary>
	public static int priceOfExplosivesAttempt = 0;
	public static int bribeExplosiveTimes = 0;

	public static int bribeSnailsTimes = 0;
	public static int priceOfSnailAttempt = 0;
	public static SaleDocking SaleActionCheckpoint;
	public static bool showLockBySale = false;
	private static bool anniversaryReward = false;
	private static bool anniversaryWindowFromGame = false;
	public static bool statisticsPlayerReplay = false;
	public static bool firstCrosspromoSession = true;
	private static bool firstAuthWindowPassed = false;
    private static bool _launchDebugData = false;
	public static bool playerPrefsFailure = false;
	public static List<string> viralTractorInvites = new List<string>();
	private static string[] _viralTractorCrew = new string[]
	{"0", "1fl", "1v", "1f", "1b", "2fr", "2bl", "2vp", "2m", "2v", "3fc", "3fp", "3hr", "3`p", "3v", "3b", "4z", "4v", "4fh", "4q", "5rc", "5br", "5pp", "5v", "5m",
	"5z", "5mg", "6z", "6f", "6v", "6m", "7qr1", "7qr0", "7m", "7t", "7mf"};
	public static bool viralTractorInviteMode = false;

	public static bool seasonTutorialSession = false;
	public static bool googlePlayGamesWindowOn = false;
	/// <summary>
	/// Wins counted within the session for the streak achievements, capped at 100. It is not saved,
	/// and ResetLevelWinStreak clears it.
	/// </summary>
	private static int _levelWinStreak;
	public static bool seasonPaywallFodderFromNotification = false;
	
	#region DEBUG INFORMATION FOR SALES
    /// <summary>
    /// Session number in a cycle of 1 to 19, advanced by UpdateSalesAnalyticsSession. Each field
    /// below holds this number if its event happened in the current session, and 0 otherwise.
    /// </summary>
    private static int _salesAnalyticsSessionCount = 0;
    private static int _playerBoughtBonusSession = 0;
    private static int _playerUseBonusSession;
    private static int _playerUseBonusToZero;
    private static int _playerBoughtMovesCoins300;
    private static int _playerFailedToBuyMoves;
    private static int _playerFailedToBuyItem;
    #endregion

    /// <summary>
    /// Set when unlimited time is bought. It tells the next TryReplaceLocalUnlimPurcahaseTime call
    /// to restart the clock instead of subtracting elapsed time, and that call clears it.
    /// </summary>
    public static bool _localUnlimJustBuy;
	
	public static bool IsSelectionTutorialComplete()
    {
        return _userData.TutorialSelectionComplete;
    }
    public static void ReportSelectionTutorialCompleted()
    {
        _userData.TutorialSelectionComplete = true;
        WriteUserData();
    }
    public static bool IsNormalModeCompleted()
    {
        // Once the first level of the first season has stars, the normal, jar and time tutorials
        // all count as complete, even if their own flags were never set.
        if (IsLevelPassed(0, 0))
            return true;

        return _userData.TutorialNormalModeComplete;
    }
    public static void ReportNormalModeTutorialComplete()
    {
        _userData.TutorialNormalModeComplete = true;
        WriteUserData();
    }

    public static bool IsJarModeCompleted()
    {
        if (IsLevelPassed(0, 0))
            return true;

        return _userData.TutorialJarModeComplete;
    }
    public static void ReportJarModeTutorialComplete()
    {
        _userData.TutorialJarModeComplete = true;
        WriteUserData();
    }
    public static bool IsTimeModeTutorialComplete()
    {
        if (IsLevelPassed(0, 0))
            return true;

        return _userData.TutorialTimeModeComplete;
    }
    public static void ReportTimeModeTutorialComplete()
    {
        _userData.TutorialTimeModeComplete = true;
        WriteUserData();
    }

    public static bool GetFirstAction()
	{
		return _firstOffer;
	}

	public static bool GetSecondAction()
	{
		return _secondOffer;
	}

	public static bool GetVipAction()
	{
		return _vipOffer;
	}

	public static bool IsAnyOfferAvaliable()
	{
		return false;
	}

	public static float GetOfferTimer()
	{
		return _offerTimer;
	}

	private static bool IsLastOfferReady()
	{
		// An empty purchase time counts as ready, so a player who never bought the offer can see
		// it.
		if (string.IsNullOrEmpty(_userData.LastOfferPurchaseTime))
		{
			return true;
		}

		// The stored string is parsed with the current culture. A value that does not parse throws
		// a FormatException.
		DateTime lastOfferTime = DateTime.Parse(_userData.LastOfferPurchaseTime);
		var span = DateTime.Now - lastOfferTime;
		// Ready only after more than 24 hours. For example, 30 h since the purchase returns true,
		// while 5 h logs the span and returns false.
		if ((span.TotalHours > 0) && (span.TotalHours > 24))
		{
			return true;
		}

		Debug.Log(string.Format("Last offer purchased {0} h later", span.TotalHours));
		return false;
	}

	public static bool IsCanShowOfferWindow()
	{
		// The test is for equality, so a count of 4 or more gives false just as 2 does.
		return _offerGamesCount == 3;
	}

	public static void GivePlayerSuperTile()
	{
		playerGotSupertile = true;
	}

	public static void ConsumePlayerSuperTile()
	{
		playerGotSupertile = false;
	}

	public static bool PlayerGotSupertile()
	{
		return playerGotSupertile;
	}

	public static void GiveAdReward(int adCounter, AdRewardResults results)
	{
		Debug.Log("VIDEO REWRD " + adCounter);
		// Each result is checked on its own, and only one branch matches a given value. Coins and
		// lives are saved here; the super tile is a session-only flag.
		int coinsInUserDataBeforeAward = _userData.Coins;

		if (results == AdRewardResults.Coins)
		{
			// The 50 coins added here are the same amount SendAdAwardData reports as
			// coin_operations.
			_userData.Coins += 50;
			WriteUserData();
			FireOnCoinsChangedEvent(coinsInUserDataBeforeAward);
			SendAdAwardData(adCounter);
		}

		if (results == AdRewardResults.Lives)
		{
			RestoreLive();
			SendVideoGiftLivesData();
		}

		if (results == AdRewardResults.Moves)
		{
			// FindObjectOfType returns null when no TaskController is in the loaded scene, so this
			// branch works only during a level.
			UnityEngine.Object.FindObjectOfType<TaskController>().AddMoves(3);
			SendVideoGiftMovesData();
		}

		if (results == AdRewardResults.Supertile)
		{
			GivePlayerSuperTile();
		}
	}

	public static void UpdateSalesAnalyticsSession()
	{
		// Cycles through 1 to 19. Starting from 0 the first session is 1, and the call after 19
		// reaches 20 and wraps back to 1.
		_salesAnalyticsSessionCount++;
		if (_salesAnalyticsSessionCount >= 20)
		{
			_salesAnalyticsSessionCount = 1;
		}
		// These markers hold a session number only for events in the current session, so each new
		// session clears them.
		_playerUseBonusSession = 0;
		_playerBoughtBonusSession = 0;
		_playerUseBonusToZero = 0;
		_playerBoughtMovesCoins300 = 0;
		_playerFailedToBuyMoves = 0;
		_playerFailedToBuyItem = 0;
	}

	public static void UpdateSalesAnalyticsBoughtBonus()
	{
		_playerBoughtBonusSession = _salesAnalyticsSessionCount;
	}

	public static void UpdateSalesAnalyticsUseBonus(BonusTypes usingBonus)
	{
		_playerUseBonusSession = _salesAnalyticsSessionCount;	
		UpdatePlayerUseBonusToZero(usingBonus);
	}

	/// <summary>
	/// The stock is read at the moment of this call. It reflects the count before or after the use
	/// depending on whether UseBonus has already run. An unknown bonus type clears the marker.
	/// </summary>
	private static void UpdatePlayerUseBonusToZero(BonusTypes usingBonus)
	{
		switch (usingBonus)
		{
			case BonusTypes.LineVertical:
			if(_userData.Plow == 0 )
				_playerUseBonusToZero = _salesAnalyticsSessionCount;
			break;
			case BonusTypes.SingleTile:
			if (_userData.Pitchfork == 0)
				_playerUseBonusToZero = _salesAnalyticsSessionCount;
			break;
			case BonusTypes.Mixer:
			if (_userData.Tornados == 0)
				_playerUseBonusToZero = _salesAnalyticsSessionCount;
			break;
			default:
			_playerUseBonusToZero = 0;
			break;
		}
	}

	private static void UpdatePlayerAnalyticsBoughtMoves()
	{
		// Both callers deduct the price first, so this tests the balance left after the purchase.
		// For example, 450 coins and a price of 200 leave 250, which is below 300 and is recorded.
		if (_userData.Coins < 300)
		{
			_playerBoughtMovesCoins300 = _salesAnalyticsSessionCount;
		}
	}

	public static void UpdatePlayerAnalyticsFailedBuyItem()
	{
		_playerFailedToBuyItem = _salesAnalyticsSessionCount;
	}

	public static void UpdatePlayerAnalyticsFailedBuyMoves()
	{
		_playerFailedToBuyMoves = _salesAnalyticsSessionCount;
	}

	public static bool PlayerQuitFromLevel
	{
		get { return _playerQuitFromLevel; }
		set { _playerQuitFromLevel = value; }
	}

	public static bool PlayerWonLastTime
	{
		get { return _playerWonLastTime; }
		set { _playerWonLastTime = value; }
	}

	public static bool PlayerOrderAutoLaunchLevel
	{
		get { return _playerOrderAutoLaunchLevel; }
		set { _playerOrderAutoLaunchLevel = value; }
	}

	public static bool PlayerOpenMapFromLevel
	{
		get { return _playerOpenMapFromLevel; }
		set { _playerOpenMapFromLevel = value; }
	}

	public static bool OnGooglePlayGames
	{
		get { return _userData.OnGooglePlayGames; }
		set
		{
			// Saved at once, so the setting survives a restart without any other write.
			_userData.OnGooglePlayGames = value;
			UserDataHolder.WriteUserData();
		}
	}

	/// <summary>
	/// The Christmas and Valentine sale windows: the offer was shared, the pack was bought; once
	/// both are true the share bonus is paid by Consume...SaleBonus.
	/// </summary>
	public static bool IsChristmasSaleShared
	{
		get { return _userData.ChristmasSaleShared; }
		set
		{
			_userData.ChristmasSaleShared = value;
			WriteUserData();
		}
	}

	public static bool IsChristmasSalePurchased
	{
		get { return _userData.ChristmasSalePurchased; }
	}

	public static void ConsumeCristmasSaleBonus()
	{
		// Adds the coins and saves them but raises no coin event. Callers report the change
		// themselves.
		_userData.Coins += 1500;
		WriteUserData();
	}

	public static bool IsValentineSaleShared
	{
		get { return _userData.ValentineSaleShared; }
		set
		{
			_userData.ValentineSaleShared = value;
			WriteUserData();
		}
	}

	public static bool IsValentineSalePurchased
	{
		get { return _userData.ValentineSalePurchased; }
	}

	public static void ConsumeValentineSaleBonus()
	{
		_userData.Coins += 300;
		WriteUserData();
	}

	/// <summary>
	/// Remembers that the cross promotion of this type was shown to its end.
	/// </summary>
	public static void ConsumeCrossPromo(CrossPromoType type)
	{
		// Types are stored as ints, and a type already stored is not added twice. The record is
		// written in either case.
		if (!_userData.ConsumedCrossPromos.Contains((int)type))
		{
			_userData.ConsumedCrossPromos.Add((int)type);
		}
		WriteUserData();
	}

	public static void TryGiveGoogleAchievementForSeasons()
	{
		// Each season achievement depends on the last level, index 19, of a fixed season: 0, 2 or
		// 19. ReportProgress with 100 unlocks it, and the result callbacks are ignored.
		if (AppController.GetInstance().GoogleGameCenterController.CanReportAchievement())
		{
			if (IsLevelPassed(0, 19))
			{
				Social.ReportProgress("ACHIEVEMENT_ID_01", 100, success => { });
			}

			if (IsLevelPassed(2, 19))
			{
				Social.ReportProgress("ACHIEVEMENT_ID_02", 100, success => { });
			}

			if (IsLevelPassed(19, 19))
			{
				Social.ReportProgress("ACHIEVEMENT_ID_03", 100, success => { });
			}
		}
	}

	public static void TryGiveGoogleAchievementForLevelStreak()
	{
		// The streak is counted before the reporting check, so wins still count while achievements
		// cannot be reported. Each threshold already reached is reported again on every later win.
		_levelWinStreak++;
		if (_levelWinStreak >= 100)
		{
			_levelWinStreak = 100;
		}

		if (AppController.GetInstance().GoogleGameCenterController.CanReportAchievement())
		{
			if (_levelWinStreak >= 5)
			{
				Social.ReportProgress("ACHIEVEMENT_ID_04", 100, success => { });

			}

			if (_levelWinStreak >= 15)
			{
				Social.ReportProgress("ACHIEVEMENT_ID_05", 100, success => { });
			}

			if (_levelWinStreak >= 25)
			{
				Social.ReportProgress("ACHIEVEMENT_ID_06", 100, success => { });
			}
		}
	}

	/// <summary>
	/// Достижения: Приглашения друзей
	/// </summary>
	/// <param name="postingCase"> По умолчанию false. Если играем не по почте - true.</param>
	public static void GoogleAchievementsFriendsInvite(bool postingCase = false)
	{
		// The first achievement is advanced only when postingCase is false; the second is advanced
		// on every call.
		if (AppController.GetInstance().GoogleGameCenterController.CanReportAchievement())
		{
			if (!postingCase)
			{
				PlayGamesPlatform.Instance.IncrementAchievement("ACHIEVEMENT_ID_07", 1, success => { });
			}

			PlayGamesPlatform.Instance.IncrementAchievement("ACHIEVEMENT_ID_08", 1,
				success => { });

		}
	}

	/// <summary>
	/// Достижения: Просмотры рекламы
	/// </summary>
	public static void GoogleAchievementsVideo()
	{
		if (AppController.GetInstance().GoogleGameCenterController.CanReportAchievement())
		{
			// Each call advances both video achievements by one step.
			PlayGamesPlatform.Instance.IncrementAchievement("ACHIEVEMENT_ID_09", 1, success => { });
			PlayGamesPlatform.Instance.IncrementAchievement("ACHIEVEMENT_ID_10", 1, success => { });

		}
	}

	/// <summary>
	/// Достижения: Траты монет. Учитывается потраченная валюта в любых покупках.
	/// Перед вызовом метода дополнительно проверь совершалась ли покупка.
	/// </summary>
	/// <param name="startValue"> Баланс игрока до покупки</param>
	/// <param name="endValue"> Баланс игрока после покупки</param>
	public static void GoogleAchievementsCoinsSpent(int startValue, int endValue)
	{
		if (AppController.GetInstance().GoogleGameCenterController.CanReportAchievement())
		{
			if (startValue > endValue)
			{
				// One step for every 10 coins spent, using integer division. For example, 1000 to
				// 600 gives 40 steps, while spending 5 coins gives 0, and remainders are dropped.
				int steps = (startValue - endValue) / 10;
				PlayGamesPlatform.Instance.IncrementAchievement("ACHIEVEMENT_ID_11", steps, success => { });
				PlayGamesPlatform.Instance.IncrementAchievement("ACHIEVEMENT_ID_12", steps, success => { });
				PlayGamesPlatform.Instance.IncrementAchievement("ACHIEVEMENT_ID_13", steps, success => { });
			}

			// The balance thresholds are checked on every call, including calls where coins were
			// gained.
			if (_userData.Coins >= 2000)
			{
				Social.ReportProgress("ACHIEVEMENT_ID_14",100,
					success => { });
			}

			if (_userData.Coins >= 10000)
			{
				Social.ReportProgress("ACHIEVEMENT_ID_15", 100,
					success => { });
			}

			if (_userData.Coins >= 25000)
			{
				Social.ReportProgress("ACHIEVEMENT_ID_16", 100,
					success => { });
			}
		}
	}

	/// <summary>
	/// Достижения: Игроки одновременно на карте. Принимает количество игроков.
	/// </summary>
	public static void TryGiveGoogleAchievementForFriendsOnline(int count)
	{
		// The count is checked against 1, 10 and 25, and every threshold reached is reported in
		// the same call.
		if (AppController.GetInstance().GoogleGameCenterController.CanReportAchievement())
		{
			if (count >= 1)
			{
				Social.ReportProgress("ACHIEVEMENT_ID_17", 100,
					success => { });
			}

			if (count >= 10)
			{
				Social.ReportProgress("ACHIEVEMENT_ID_18", 100,
					success => { });
			}

			if (count >= 25)
			{
				Social.ReportProgress("ACHIEVEMENT_ID_19", 100,
					success => { });
			}
		}
	}

	/// <summary>
	/// Достижения: Игровые дни подряд
	/// </summary>
	public static void TryGiveGoogleAchievementForDaysStreak()
	{
		// The streak is not saved here. During LoadUserData and RefreshDataAfterUnpause, the
		// CalcualteLives call that follows writes the record.
		_userData.GameDaysStreak = _userData.GameDaysStreak > 30 ? 30 : _userData.GameDaysStreak + 1;
		ReportDaysStreakAchievements();
	}

	/// <summary>
	/// Also called once Play Games has signed in: the streak is counted when the player's data is
	/// loaded, before the sign-in.
	/// </summary>
	public static void ReportDaysStreakAchievements()
	{
		// Reads only the stored streak, so it can be called again later without changing the
		// count.
		if (AppController.GetInstance().GoogleGameCenterController.CanReportAchievement())
		{
			if (_userData.GameDaysStreak >= 7)
			{
				Social.ReportProgress("ACHIEVEMENT_ID_20", 100,
					success => { });
			}

			if (_userData.GameDaysStreak >= 30)
			{
				Social.ReportProgress("ACHIEVEMENT_ID_21", 100,
					success => { });
			}
		}
	}

	public static void ResetLevelWinStreak()
	{
		_levelWinStreak = 0;
	}

	public static bool IsBagTutorialPassed()
	{
		return _userData.SeasonBagsTutorialDone;
	}

	public static void BagTutorialConsume()
	{
		_userData.SeasonBagsTutorialDone = true;
		WriteUserData();
	}

	public static bool QuestTutorialPassed()
    {
        return _userData.SeasonQuestTutorialDone;
    }

    public static void QuestTutorialConsume()
    {
        _userData.SeasonQuestTutorialDone = true;
        WriteUserData();
    }

    public static bool InfoAcornToStonePassed()
    {
        return _userData.InfoAcornToStoneDone;
    }

    public static void InfoAcornToStoneConsume()
    {
        _userData.InfoAcornToStoneDone = true;
        WriteUserData();
    }

	public static bool CheckSendLoadProblemData()
	{
		return false;
    }
    public static void ConsumeSendLoadProblemData()
    {
        _launchDebugData = true;
    }

	public static SocialNetworkType ChosenNetwork
	{
		get
		{
			// The network is stored as a short code. Any other string, including null, maps to
			// None.
			switch (_userData.LastSuccessfulNetwork)
			{
				case "none":
					return SocialNetworkType.None;
				case "ok":
					return SocialNetworkType.OK;
				case "vk":
					return SocialNetworkType.VK;
				case "fb":
					return SocialNetworkType.Facebook;
				default:
					return SocialNetworkType.None;
			}
		}
		set
		{
			// The setter does not write the record, so the value is saved by the next
			// WriteUserData call. An enum value not listed here leaves the stored code unchanged.
			switch (value)
			{
				case SocialNetworkType.None:
					_userData.LastSuccessfulNetwork = "none";
					break;
				case SocialNetworkType.OK:
					_userData.LastSuccessfulNetwork = "ok";
					break;
				case SocialNetworkType.VK:
					_userData.LastSuccessfulNetwork = "vk";
					break;
				case SocialNetworkType.Facebook:
					_userData.LastSuccessfulNetwork = "fb";
					break;
			}
		}
	}

	public static void IncreaseTimers()
	{
		// Each call takes one second off the stored unlimited balance, in memory only. The saved
		// balance catches up at the next write.
		if (OnTimersChanged != null) OnTimersChanged();
		UpdateLocalUnlimTimer();
	}

	public static bool GetUnlimitedState()
	{
		return _isUnlimitedEnabled;
	}

	public static int GetUnlimitedTime()
	{
		return _unlimitedTime;
	}

	public static int GetLives()
	{
		if (_userData != null)
		{
			// Unlimited status or the endless-lives cheat reports a full 5, whatever the stored
			// count is.
			if (UserDataHolder.GetLocalUnlimUnlimStatus() ||
			    AppController.GetInstance().TestCheatsHelper.EndlessLives)
			{
				return 5;
			}

			return _userData.Lives;
		}

		return 0;
	}

	public static int GetFakeLives()
	{
		return _fakeLives;
	}

	public static OpenedLevelData GetOpenedLevel()
	{
		int scoredLevels = 0;
		int openedLevel = 0;
		int openedSeason = 0;

		OpenedLevelData openedLevelData = new OpenedLevelData();
		// If the first level has no score, the result is season 0, level 0, and the per-season
		// Conches counts are not filled in.
		if (_userData.Seasons[0].Levels[0].Score == 0)
		{
			openedLevelData.OpenedLevel = openedLevel;
			openedLevelData.OpenedSeason = openedSeason;

			AnalyticsSender.OLevelData = openedLevelData;
			return openedLevelData;
		}

		// Closed seasons are skipped. Each scored level moves the opened position, so the last
		// scored level in the last opened season decides the result.
		for (int s = 0; s < _userData.Seasons.Length; s++)
		{
			PlayerData.Season season = _userData.Seasons[s];
			if (!season.IsOpened)
			{
				continue;
			}

			scoredLevels = 0;
			for (int l = 0; l < season.Levels.Length; l++)
			{
				if (season.Levels[l].Score == 0)
				{
					continue;
				}

				// For example, with levels 0 to 4 scored in season 0, the result is season 0,
				// level 5, and Conches[0] is 5. With level 19 scored, the result moves to level 0
				// of the next season if that season is open, and stays on level 19 otherwise.
				int nextIndex = l + 1;
				if (nextIndex < season.Levels.Length)
				{
					openedLevel = nextIndex;
					openedSeason = s;
				}
				else
				{
					int seasonIndex = s + 1;
					if (seasonIndex < _userData.Seasons.Length && _userData.Seasons[seasonIndex].IsOpened)
					{
						openedLevel = 0;
						openedSeason = seasonIndex;
					}
					else
					{
						openedLevel = l;
						openedSeason = s;
					}
				}

				// Counts every scored level, so a gap in the scores does not stop the count.
				scoredLevels++;
			}

			openedLevelData.Conches[s] = scoredLevels;
		}

		openedLevelData.OpenedLevel = openedLevel;
		openedLevelData.OpenedSeason = openedSeason;
		// The result is also stored in AnalyticsSender.OLevelData each time this runs.
		AnalyticsSender.OLevelData = openedLevelData;
		return openedLevelData;
	}

	public static int GetSeasonNumberFromLevel(int levelNumber)
	{
		// Integer division by 20. For example, level 45 is in season 2.
		return levelNumber/20;
	}

	public static bool IsSeasonOpened(int season)
	{
		return _userData.Seasons[season].IsOpened;
	}

	public static int GetStarsForLevel(int season, int level)
	{
		return _userData.Seasons[season].Levels[level].Stars;
	}

	public static int GetStarsForSeason(int season)
	{
		int starsForSeason = 0;

		if (_userData == null)
		{
			return 0;
		}

		for (int l = 0; l < _userData.Seasons[season].Levels.Length; l++)
		{
			if (_userData.Seasons[season].Levels[l].Stars > 0)
			{
				starsForSeason += _userData.Seasons[season].Levels[l].Stars;
			}
		}

		return starsForSeason;
	}

	public static bool IsLevelPlayedBefore(int season, int level)
	{
		return _userData.Seasons[season].Levels[level].NormalAttempts > 0;
	}

	public static int GetLevelAttempt(int season, int level)
	{
		return _userData.Seasons[season].Levels[level].NormalAttempts;
	}

	public static bool IsLevelPassed(int season, int level)
	{
		// Only the season index is checked. A level index outside the season's array still throws.
		if (season < _userData.Seasons.Length)
		{
			return _userData.Seasons[season].Levels[level].Stars > 0;
		}
		return false;
	}

	public static int GetScoreForLevel(int season, int level)
	{
		return _userData.Seasons[season].Levels[level].Score;
	}

	public static bool GetBagState(int season, int bagIndex)
	{
		return _userData.Seasons[season].OpenedBags[bagIndex];
	}

	public static int GetStarsForBag(int bagIndex)
	{
		// Bag 0 needs 20 stars, bag 1 needs 40 and bag 2 needs 60, counted within one season.
		return (bagIndex + 1)*20;
	}

	public static int GetCoins()
	{
		if (_userData != null)
		{
			return _userData.Coins;
		}
        return 0;
    }

    public static int GetBonus(BonusTypes type)
    {
        if (_userData != null)
        {
			switch (type)
			{
				case BonusTypes.LineVertical:
					return _userData.Plow;
				case BonusTypes.SingleTile:
					return _userData.Pitchfork;
				case BonusTypes.Mixer:
					return _userData.Tornados;
			}
        }
        return 0;
    }

    /// <summary>
    /// The price per unit times the count; an unlisted type costs 0.
    /// </summary>
    public static int GetBonusPrice(BonusTypes type, int count = 1)
    {
		switch (type)
		{
			case BonusTypes.SingleTile:
				return 300 * count;
			case BonusTypes.LineVertical:
				return 400 * count;
			case BonusTypes.Mixer:
				return 200 * count;
		}

        return 0;
    }

	public static void BuyBonuses(BonusTypes type, int count)
	{
        // The balance is not checked here, so the caller must check CheckCoins first or the coins
        // can go below zero.
        UpdateSalesAnalyticsBoughtBonus();
        int bonusPrice = GetBonusPrice(type, count);
		int userDataCoins = _userData.Coins;
		_userData.Coins -= bonusPrice;
        // The coin event fires before the bonus stock changes and before the record is saved.
        FireOnCoinsChangedEvent(userDataCoins);
		switch (type)
		{
			case BonusTypes.SingleTile:
				_userData.Pitchfork += count;
				break;
			case BonusTypes.LineVertical:
				_userData.Plow += count;
				break;
			case BonusTypes.Mixer:
				_userData.Tornados += count;
				break;
		}
		WriteUserData();
	}

    public static void AddBonus(BonusTypes type, int count)
    {
        switch (type)
        {
            case BonusTypes.SingleTile:
                _userData.Pitchfork += count;
                break;
            case BonusTypes.LineVertical:
                _userData.Plow += count;
                break;
            case BonusTypes.Mixer:
                _userData.Tornados += count;
                break;
        }
        WriteUserData();
    }

	public static void UseBonus(BonusTypes type)
	{
		// A stock that is already at zero stays at zero. The record is written even when nothing
		// changed.
		switch (type)
		{
			case BonusTypes.LineVertical:
				if (_userData.Plow > 0)
				{
					_userData.Plow--;
				}
				break;
			case BonusTypes.SingleTile:
				if (_userData.Pitchfork > 0)
				{
					_userData.Pitchfork--;
				}
				break;
			case BonusTypes.Mixer:
				if (_userData.Tornados > 0)
				{
					_userData.Tornados--;
				}
				break;
		}
		WriteUserData();
	}

	public static int GetBonusPackagePrice(BonusPackageType type)
    {
		int price = 0;
		switch (type)
		{
			case BonusPackageType.Package1:
				price = 2100;
				break;
			case BonusPackageType.Package2:
				price = 2400;
				break;
			case BonusPackageType.Package3:
				price = 2500;
				break;
			// An unlisted package type is priced the same as Package3.
			default:
				price = 2500;
				break;
		}
		return price;
	}

	public static void BuyBonusPackage(BonusPackageType type)
	{
		UpdateSalesAnalyticsBoughtBonus();
		int userDataCoins = _userData.Coins;
		_userData.Coins -= GetBonusPackagePrice(type);
		FireOnCoinsChangedEvent(userDataCoins);
		// Award adds the package contents and writes the record, which also saves the deduction
		// above.
		Award(new[] { new RewardData(type) });
	}
	
	public static void BuyMoves(int currentPrice)
	{
		// No balance check is made here. TryToConsumeCoinsForTenMoves is the checked form.
		int oldGold = _userData.Coins;
		_userData.Coins -= currentPrice;
		UpdatePlayerAnalyticsBoughtMoves();
		WriteUserData();
		FireOnCoinsChangedEvent(oldGold);
	}

	public static void RestoreLives()
	{
		int oldGold = _userData.Coins;
		// Lives are set to full first, so CalcualteLives takes its full-lives branch and resets
		// the timer to 1800. The 300 coins are then deducted and saved again.
		_userData.Lives = 5;
		CalcualteLives();
		_userData.Coins -= 300;
		WriteUserData();
		FireOnCoinsChangedEvent(oldGold);
	}

	public static void RestoreLive()
	{
		// Capped at 5. CalcualteLives then updates the timer and saves.
		_userData.Lives++;
		if (_userData.Lives > 5)
		{
			_userData.Lives = 5;
		}

		CalcualteLives();
	}

	public static bool CheckCoins(int price)
	{
		return _userData.Coins >= price;
	}

	public static bool HasBonus(BonusTypes type)
	{
		switch (type)
		{
			case BonusTypes.LineVertical:
				return _userData.Plow > 0;
			case BonusTypes.SingleTile:
				return _userData.Pitchfork > 0;
			case BonusTypes.Mixer:
				return _userData.Tornados > 0;
			default:
				return false;
		}
	}

	public static void LoadUserData()
	{
		// Checked before reading, so it reflects whether a saved record existed when loading
		// began.
		bool isFirstTimeLaunch = !PlayerPrefsSaver.IsHaveUserData();
		_userData = PlayerPrefsSaver.ReadUserData();
		// The steps run in a fixed order. The daily gift is updated before CalcualteLives, whose
		// write saves the gift and streak changes. CheckNewPlayer needs the first-launch flag
		// captured above.
		OpenBagsAfterLoad();
		CalculateEverydayGift();
		CalcualteLives();
		CheckNewPlayer(isFirstTimeLaunch);
        TryReplaceLocalUnlimPurcahaseTime();
	}

	/// <summary>
	/// Opens every bag whose star threshold the season meets, without giving rewards, so stored
	/// flags match stars after a load or merge. Bags are only ever opened here. For example, 45
	/// stars open bags 0 and 1.
	/// </summary>
	private static void OpenBagsAfterLoad()
	{
		foreach (var season in _userData.Seasons)
		{
			int starsAtSeason = season.Levels.Sum(l => l.Stars);
			for (int i = 0; i < season.OpenedBags.Length; i++)
			{
				int starsForBag = GetStarsForBag(i);
				if (starsAtSeason >= starsForBag)
				{
					season.OpenedBags[i] = true;
				}
			}
		}
	}

	public static void MergeWithOldData(DataMerger dataMerger, OldDataModel.RootObject oldData)
	{
		// The merged record and options are then saved together, after the bag flags are rebuilt
		// from the merged stars.
		dataMerger.MergeOldDataWithUserData(oldData, _userData);
		dataMerger.MergeOldDataWithOptionsData(oldData, Options);
		OpenBagsAfterLoad();
		WriteUserData();
		SaveOptions();
	}

	public static void WriteUserData()
	{
		PlayerPrefsSaver.WriteUserData(_userData);
	}

	public static EndBattleResult EndBattle(LevelEndData data)
	{
		EndBattleResult result = new EndBattleResult();
		// A loss returns an empty result and changes nothing, not even lives.
		if (!data.IsWin)
		{
			return result;
		}

		result.levelWinData = data;
		TryGiveGoogleAchievementForLevelStreak();

		if (data.Season == 0 && data.LevelNumber == 0)
		{
			ReportNormalModeTutorialComplete();
		}

		// A score of 0 marks a level never won. This check must come before the new score is saved
		// below.
		if (_userData.Seasons[data.Season].Levels[data.LevelNumber].Score == 0)
		{
			result.IsFirstWin = true;

            if (data.LevelNumber == 19)
            {
                result.ItemInCollection = true;
            }
		}

		if (result.IsFirstWin)
		{
			FlowerEventController.Instance.NewLevelWin();
		}

		int nextLevelIndex = data.LevelNumber + 1;
		int nextSeasonIndex = data.Season + 1;

		// If there is a next level in the same season, it is new when it has no score. If this was
		// the last level, the next season's first level is checked instead.
		if (nextLevelIndex < _userData.Seasons[data.Season].Levels.Length)
		{
			if (_userData.Seasons[data.Season].Levels[nextLevelIndex].Score == 0)
			{
				result.IsNewLevel = true;
			}
		}
		else if (nextSeasonIndex < _userData.Seasons.Length)
		{
			if (_userData.Seasons[nextSeasonIndex].Levels[0].Score == 0)
			{
				result.IsNewSeason = true;
			}
		}

		if (nextSeasonIndex < _userData.Seasons.Length)
		{
			result.IsNextSeasonLocked = !_userData.Seasons[nextSeasonIndex].IsOpened;
		}

		// Stars and score each keep the best value reached, so a weaker replay lowers neither.
		if (data.Stars > _userData.Seasons[data.Season].Levels[data.LevelNumber].Stars)
		{
			_userData.Seasons[data.Season].Levels[data.LevelNumber].Stars = data.Stars;
		}

		if (data.Points > _userData.Seasons[data.Season].Levels[data.LevelNumber].Score)
		{
			_userData.Seasons[data.Season].Levels[data.LevelNumber].Score = data.Points;
		}

		if (data.LevelNumber == 19)
		{
			TryGiveGoogleAchievementForSeasons();
		}

		// Bags are checked against the season's stars after the new stars are saved. For example,
		// if the stars go from 38 to 41, bag 1 (40 stars) opens, and its rewards are added and
		// marked in result.BagOpened.
		for (int i = 0; i < _userData.Seasons[data.Season].OpenedBags.Length; i++)
		{
			if (_userData.Seasons[data.Season].OpenedBags[i])
			{
				continue;
			}

			int starsForBag = GetStarsForBag(i);
			if (GetStarsForSeason(data.Season) >= starsForBag)
			{
				result.BagOpened[i] = true;
				_userData.Seasons[data.Season].OpenedBags[i] = true;
				List<RewardData> currentBagRewards = GetBagRewards(i, data.Season);
				Award(currentBagRewards);
			}
		}

		// A win gives back the life that StartBattle took, up to 5.
		if (_userData.Lives < 5)
		{
			_userData.Lives++;
		}

		WriteUserData();
		return result;
	}

	public static void CalcualteLives()
	{
		// LiveTime is where the refill clock starts, and every 1800 s since then is worth one
		// life. With full lives the clock is idle and the timer reads 1800.
		if (_userData.Lives < 5)
		{
			DateTime liveTime = _userData.LiveTime;
			TimeSpan span = DateTime.Now - liveTime;
			int lives = (int) (span.TotalSeconds/1800);
			// A negative span means the clock is earlier than LiveTime. Adding the span moves
			// LiveTime to now, so the refill starts over from the current time.
			if (span.TotalSeconds < 0)
			{
				Debug.Log(liveTime);
				liveTime += span;
				_userData.LiveTime = liveTime;
				span = DateTime.Now - liveTime;
				Debug.Log(liveTime);
 			}

			// For example, 2 lives with LiveTime 4000 s ago gives 2 whole periods. LiveTime moves
			// forward by 3600 s, lives become 4, and the timer becomes 4000 % 3600 = 400.
			if (span.TotalSeconds > 1800)
			{
				int livesToAdd = lives;
				if (livesToAdd < 0)
				{
					livesToAdd = 0;
				}

				if (livesToAdd > 5)
				{
					livesToAdd = 5;
				}

				// LiveTime moves forward only by whole periods, so the part-period already counted
				// is kept.
				DateTime timeToSet = liveTime.Add(new TimeSpan(0, 0, livesToAdd * 1800));
				_userData.LiveTime = timeToSet;
				if (lives > 0)
				{
					int livesNew = _userData.Lives + lives;
					int fakeLivesNew = _fakeLives + lives;
					if (livesNew > 5)
					{
						_userData.Lives = 5;
					}
					else
					{
						_userData.Lives = livesNew;
					}

					if (fakeLivesNew > 5)
					{
						_fakeLives = 5;
					}
					else
					{
						_fakeLives = fakeLivesNew;
					}
				}
			}

			// When no whole period has passed, the timer is simply the seconds elapsed since
			// LiveTime.
			if (_userData.Lives < 5)
			{
				if (lives > 0)
				{
					_timer = (float)span.TotalSeconds % (lives * 1800);
				}
				else
				{
					_timer = (float)span.TotalSeconds;
				}
			}
			else
			{
				_timer = 1800;
			}
		}
		else
		{
			_timer = 1800;
		}
		// The record is written on every call, including when nothing changed.
		WriteUserData();
	}

	private static void CalculateEverydayGift()
	{
		if (!string.IsNullOrEmpty(_userData.VisitTime))
		{
			// Both parse and write use the same "yyyy.MM.dd HH:mm:ss" pattern.
			DateTime lastVisit = DateTime.ParseExact(_userData.VisitTime, "yyyy.MM.dd HH:mm:ss", CultureInfo.CurrentCulture);
			// Time is measured from midnight of the last visit day. More than 1440 minutes means a
			// later calendar day, and less than 2880 minutes means the very next day.
			DateTime zeroValue = new DateTime(lastVisit.Year, lastVisit.Month, lastVisit.Day, 0, 0, 0);
			TimeSpan loginIntervalAll = DateTime.Now - zeroValue;

			// For example, a visit at 23:00 and a return at 09:00 the next day is 1980 minutes
			// from that midnight, so the gift day advances. A return at 09:00 two days later is
			// 3420 minutes, which resets both the gift day and the streak.
			if (loginIntervalAll.TotalMinutes > 1440)
			{
				_userData.GiftToken = false;
				_userData.ExtraMovesGift = 0;
				if (loginIntervalAll.TotalMinutes < 2880)
				{
					// The gift day runs in a cycle from 0 to 6 and wraps to 0 after day 6.
					if (_userData.DayGift + 1 < 7)
					{
						_userData.DayGift++;
					}
					else
					{
						_userData.DayGift = 0;
					}

					TryGiveGoogleAchievementForDaysStreak();
				}
				else
				{
					_userData.DayGift = 0;
					_userData.GameDaysStreak = 0;
				}

				// The visit time is rewritten only when a new day is counted. Later visits on the
				// same day keep the first visit's timestamp.
				_userData.VisitTime = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss");
			}
		}
		else
		{
			_userData.VisitTime = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss");
		}
	}

	public static void RefreshDataAfterUnpause()
	{
		// Same order as LoadUserData, so the write in CalcualteLives also saves the gift changes.
		CalculateEverydayGift();
		CalcualteLives();
	}

	public static void StartBattle()
	{
		if (UserDataHolder.GetLocalUnlimUnlimStatus() || AppController.GetInstance().TestCheatsHelper.EndlessLives)
		{
			// Unlimited status or the cheat tops lives up to full before the battle starts.
			if (_userData.Lives < 5)
			{
				_userData.Lives = 5;
			}
		}

		if (_userData.Lives > 0)
		{
			_fakeLives = _userData.Lives;
			// Starting with full lives starts the refill clock now, because that is the first life
			// taken from a full count.
			if (_userData.Lives == 5)
			{
				_userData.LiveTime = DateTime.Now;
			}
			AppController.GetAnalyticsSender().IncreaseNormalModeTriesCount();

			// No life is taken while unlimited status is on. Under the cheat alone a life is
			// taken, but the next battle refills to 5. With 0 lives nothing is deducted and no
			// attempt is counted.
			if (!UserDataHolder.GetLocalUnlimUnlimStatus())
			{
				_userData.Lives--;
			}
		}
		CalcualteLives();
	}

	public static void IncreaseAttemtps()
	{
		AppController instance = AppController.GetInstance();
		// Uses the season and level held by AppController. The count is not saved here.
		_userData.Seasons[instance.currentSeason].Levels[instance.currentLevel].NormalAttempts++;
	}

	public static float GetTimer()
	{
		return _timer;
	}

	public static float GetLiveTimeSpan()
	{
		var span = DateTime.Now - _userData.LiveTime;
		var spanSeconds = (float) span.TotalSeconds;
		// Seconds left until lives are full. For example, with 3 lives and 600 s since LiveTime,
		// the result is 2 × 1800 − 600 = 3000.
		return (5 - _userData.Lives)*1800 - spanSeconds;
	}

	public static void IncreaseTimer()
	{
		_timer++;

		if (_isUnlimitedEnabled)
		{
			_unlimitedTime++;
		}
	}

	public static void CoinsCheat()
	{
		int oldGold = _userData.Coins;
		// Adds the coins and raises the event without saving; a later write saves them.
		_userData.Coins += 1000;
		FireOnCoinsChangedEvent(oldGold);
	}

	public static bool TryToConsumeCoinsForTenMoves(int currentPrice)
	{
		// Deducts only when the balance covers the price, and does not save.
		if (_userData.Coins >= currentPrice)
		{
			_userData.Coins -= currentPrice;
			UpdatePlayerAnalyticsBoughtMoves();
			return true;
		}

		return false;
	}

	public static bool TryToConsumeBribeForExplosives()
	{
		int bribePrice = 0 * (bribeExplosiveTimes - 1)
		+ 300;
		// The price is recorded before the balance check, and the deduction that follows is not
		// saved.
		priceOfExplosivesAttempt = bribePrice;
		if (_userData.Coins >= bribePrice)
		{
			_userData.Coins -= bribePrice;
			return true;
		}

		return false;
	}

	public static bool TryToConsumeBribeForSnails()
	{
		int bribePrice = 0 * (bribeSnailsTimes - 1)
		+ 300;
		priceOfSnailAttempt = bribePrice;
		if (_userData.Coins >= bribePrice)
		{
			_userData.Coins -= bribePrice;
			return true;
		}

		return false;
	}

    public static void Cheat(int levelToOpen)
    {
		// Progress is wiped first. Then levels are marked in order across seasons with 2 stars and
		// a fixed score, and each season reached is opened. Marking stops once the count reaches
		// levelToOpen. For example, 25 fills season 0 and levels 0 to 4 of season 1.
		ResetProgress();
        _userData.Lives = 5;
        int nExtraProgress = levelToOpen;
        int markedLevels = 0;

		for (int seasonIndex = 0; seasonIndex < _userData.Seasons.Length; seasonIndex++)
		{
			for (int j = 0; j < _userData.Seasons[seasonIndex].Levels.Length; j++)
			{
				_userData.Seasons[seasonIndex].Levels[j].Stars = 2;
				_userData.Seasons[seasonIndex].Levels[j].Score = 27700;
				markedLevels++;
				_userData.Seasons[seasonIndex].IsOpened = true;
				// The count is checked after a level is marked, so a value of 0 or less still
				// marks the first level.
				if (markedLevels >= nExtraProgress)
				{
					break;
				}
			}

			if (markedLevels >= nExtraProgress)
			{
				break;
			}
		}

		// Bags are opened from the new star totals without rewards. For example, a fully marked
		// season has 40 stars and opens bags 0 and 1.
		for (int seasonIndex = 0; seasonIndex < _userData.Seasons.Length; seasonIndex++)
		{
			for (int i = 0; i < _userData.Seasons[seasonIndex].OpenedBags.Length; i++)
			{
				if (GetStarsForSeason(seasonIndex) >= GetStarsForBag(i))
				{
					_userData.Seasons[seasonIndex].OpenedBags[i] = true;
				}
			}
		}
		WriteUserData();
    }

	public static bool SeasonsCopyForPreviewEnabled
	{
		get { return _userData.SeasonsCopyForPreviewEnabled; }
	}

	public static void SaveOrLoadProgressforPreview(bool wantToSave)
	{
		// Works only when test cheats are enabled. Saving copies each season into the preview
		// array, loading copies it back, and the flag records whether a copy is held.
		if (AppController.GetInstance().EnableTestCheats)
		{
			// Each season is copied through its saved form, so the two arrays never share a season.
			if (wantToSave)
			{
				for (int i = 0; i < _userData.Seasons.Length; i++)
				{
					_userData.SeasonsCopyForPreview[i].ReadFormJson(_userData.Seasons[i].ToJsonObject());
				}
			}
			else
			{
				for (int i = 0; i < _userData.Seasons.Length; i++)
				{
					_userData.Seasons[i].ReadFormJson(_userData.SeasonsCopyForPreview[i].ToJsonObject());
				}
			}
			_userData.SeasonsCopyForPreviewEnabled = wantToSave;

			WriteUserData();
		}
	}

	public static void AddPurchase(PurchaseType type)
	{
		int oldGold = _userData.Coins;
		Debug.Log(type + " purchased");
		PaymentController paymentController = AppController.GetInstance().PaymentController;

		// Each pack case adds its own coins, bonuses and unlimited seconds.
		// UpdateLocalUnlimActionPurchase writes the record, which saves the coins and bonuses
		// added before it. LastPurchaseTime, set after that write, is saved at the next write.
		switch (type)
		{
			case PurchaseType.GameStarterPack:
				{
					_userData.Coins += 2000;
					FireOnCoinsChangedEvent(oldGold);

					_userData.Pitchfork += 3;
					_userData.Tornados += 3;
					_userData.Plow += 3;

					UpdateLocalUnlimActionPurchase(10800);

                    if (PlayerUnlimChanged != null)
                    {
                        PlayerUnlimChanged();
                    }

                    SaleDataHolder.ConsumeNewbiePack(0);
					_userData.LastPurchaseTime = DateTime.Now;
					break;
				}
			case PurchaseType.SalePack1:
				{
					_userData.Coins += 1000;
					FireOnCoinsChangedEvent(oldGold);

					_userData.Pitchfork += 2;
					_userData.Plow += 2;

					UpdateLocalUnlimActionPurchase(7200);

                    if (PlayerUnlimChanged != null)
                    {
                        PlayerUnlimChanged();
                    }

					SaleDataHolder.ConsumeSalePack(0);

					_userData.LastPurchaseTime = DateTime.Now;
					break;
				}
			case PurchaseType.SalePack2:
				{
					_userData.Coins += 2000;
					FireOnCoinsChangedEvent(oldGold);

					_userData.Pitchfork += 3;
					_userData.Plow += 3;
					_userData.Tornados++;

					UpdateLocalUnlimActionPurchase(10800);

                    if (PlayerUnlimChanged != null)
                    {
                        PlayerUnlimChanged();
                    }

					SaleDataHolder.ConsumeSalePack(0);

				    _userData.LastPurchaseTime = DateTime.Now;
					break;
				}
			case PurchaseType.SalePack3:
				{
					_userData.Coins += 3000;
					FireOnCoinsChangedEvent(oldGold);

					_userData.Pitchfork +=  5;
					_userData.Plow += 5;

					UpdateLocalUnlimActionPurchase(18000);

                    if (PlayerUnlimChanged != null)
                    {
                        PlayerUnlimChanged();
                    }

					SaleDataHolder.ConsumeSalePack(0);

					_userData.LastPurchaseTime = DateTime.Now;
					break;
				}
			case PurchaseType.SalePack4:
				{
					_userData.Coins += 7000;
					FireOnCoinsChangedEvent(oldGold);

					_userData.Pitchfork += 10;
					_userData.Tornados += 5;
					_userData.Plow += 10;

					UpdateLocalUnlimActionPurchase(7200);
                    if (PlayerUnlimChanged != null)
                    {
                        PlayerUnlimChanged();
                    }

					SaleDataHolder.ConsumeSalePack(0);

					_userData.LastPurchaseTime = DateTime.Now;
					break;
				}
			case PurchaseType.CoinsPack1:
				{
					_userData.Coins += 7000;
					FireOnCoinsChangedEvent(oldGold);

					UpdateLocalUnlimActionPurchase(7200);
                    if (PlayerUnlimChanged != null)
                    {
                        PlayerUnlimChanged();
                    }

					_userData.LastPurchaseTime = DateTime.Now;
					break;
				}
			case PurchaseType.CoinsPack2:
				{
					_userData.Coins += 19000;
					FireOnCoinsChangedEvent(oldGold);

					UpdateLocalUnlimActionPurchase(7200);
                    if (PlayerUnlimChanged != null)
                    {
                        PlayerUnlimChanged();
                    }

					_userData.LastPurchaseTime = DateTime.Now;
					break;
				}
			case PurchaseType.CristmasSale:
			case PurchaseType.CristmasSaleBonus:
				// The sale flag is set, and then the default case adds the coins listed in
				// GetCoinsFromPurchaseType.
				_userData.ChristmasSalePurchased = true;
				goto default;
			case PurchaseType.ValentineSale:
			case PurchaseType.ValentineSaleBonus:
				_userData.ValentineSalePurchased = true;
				goto default;
			default:
				{
					// A type not listed in GetCoinsFromPurchaseType adds 600 coins.
					_userData.Coins += GetCoinsFromPurchaseType(type);
					_userData.LastPurchaseTime = DateTime.Now;
					WriteUserData();
					FireOnCoinsChangedEvent(oldGold);
				}
				break;
		}
	}

	public static void PurchaseFail(PurchaseType type)
	{
	}

	
	public static void OnSucessLoginedFirstTime()
	{
		int oldCoins = _userData.Coins;
		// Adds 1000 coins and saves before raising the event.
		_userData.Coins += 1000;
		WriteUserData();
		FireOnCoinsChangedEvent(oldCoins);
	}

	public static bool FirstAuthWindowPassed
	{
		get
		{
			return firstAuthWindowPassed;
		}
		set
		{
			firstAuthWindowPassed = value;
		}
	}

	public static int GetCoinsFromPurchaseType(PurchaseType type)
	{
		switch (type)
		{
			case PurchaseType.Coins1: return 600;
			case PurchaseType.Coins2: return 1200;
			case PurchaseType.Coins3: return 7800;
			case PurchaseType.Coins4: return 26000;
			case PurchaseType.ActionFirst: return 2600;
			case PurchaseType.ActionSecond: return 4200;
			case PurchaseType.ActionVip: return 60000;
			case PurchaseType.Action39: return 8000;
			case PurchaseType.Coins5: return 700;
			case PurchaseType.Coins6: return 3500;
			case PurchaseType.Coins7: return 10500;
			case PurchaseType.Coins9: return 7500;
			case PurchaseType.Coins8: return 25000;
			case PurchaseType.Coins10: return 300;
			case PurchaseType.Coins11: return 1600;
			case PurchaseType.Coins12: return 3300;
			case PurchaseType.CoinsPack1: return 7000;
			case PurchaseType.CoinsPack2: return 19000;
			case PurchaseType.Action3: return 700;
			case PurchaseType.Action4: return 3500;
			case PurchaseType.ActionVip2: return 25000;
			case PurchaseType.CristmasSale: return 7000;
			case PurchaseType.CristmasSaleBonus: return 8500;
			case PurchaseType.ValentineSale: return 3000;
			case PurchaseType.ValentineSaleBonus: return 3300;
			case PurchaseType.PlantTreeSale: return 6000;
			case PurchaseType.PlantTreeSaleBonus: return 7000;
			case PurchaseType.ParentsDaySale3k: return 3500;
			case PurchaseType.ParentsDaySale12k: return 12000;
			case PurchaseType.CakeSale35: return 3500;
			case PurchaseType.CakeSale1050: return 10500;
			case PurchaseType.SaleHarvest35: return 3500;
			case PurchaseType.SaleHarvest105: return 10500;
			case PurchaseType.SaleElection35: return 3500;
			case PurchaseType.SaleEndlessSummer1: return 3500;
			case PurchaseType.SaleEndlessSummer2: return 12000;
			case PurchaseType.SaleYourCoinShop1: return 3500;
			case PurchaseType.SaleYourCoinShop2: return 25000;
			case PurchaseType.SaleAnimalWelfare1: return 3500;
			case PurchaseType.SaleAnimalWelfare2: return 10000;
			case PurchaseType.SaleHalloween1: return 3500;
			case PurchaseType.SaleHalloween2: return 10000;
			case PurchaseType.HarvestSharing1: return 3800;
			case PurchaseType.HarvestSharing2: return 9000;
			case PurchaseType.NewYearRush1: return 3500;
			case PurchaseType.NewYearRush2: return 10000;
			case PurchaseType.StarterPack: return 1000;
			case PurchaseType.Free500ForPurchase: return 500;
			case PurchaseType.Singletime300: return 300;
			case PurchaseType.Everyday50: return 50;
			case PurchaseType.GameStarterPack: return 2000;
			case PurchaseType.SalePack1: return 1000;
			case PurchaseType.SalePack2: return 2000;
			case PurchaseType.SalePack3: return 3000;
			case PurchaseType.SalePack4: return 7000;
        }

        // Any type not listed gets 600 coins.
        return 600;
    }

    public static int GetUnlimFromPurchaseType(PurchaseType type)
    {
        // Only the two coin packs give time, 7200 s each. Every other type gives 0.
        switch (type)
        {
		    case PurchaseType.CoinsPack1: return 7200;
            case PurchaseType.CoinsPack2: return 7200;
        }
        return 0;
    }

	public static void LoadOptions()
	{
		// Options is a separate record from _userData, saved with SaveOptions.
		Options = PlayerPrefsSaver.ReadUserOptions();
	}

	public static void SaveOptions()
	{
		PlayerPrefsSaver.WriteUserOptions(Options);
	}

	/// <summary>
	/// The coin achievements are checked on every change, gains as well as spending.
	/// </summary>
	public static void FireOnCoinsChangedEvent(int previousSum)
	{
		if (OnCoinsChanged != null)
		{
			OnCoinsChanged();
		}
		// Passing the balances from before and after lets spending be counted. A gain gives no
		// steps, but the balance thresholds are still checked.
		GoogleAchievementsCoinsSpent(previousSum, _userData.Coins);
	}

	/// <summary>
	/// For coins changed by a call that did not report them, e.g. ConsumeCristmasSaleBonus.
	/// </summary>
	public static void FireOnCoinsChangedEvent()
	{
		// Passing the current balance as the earlier one means no spending steps are counted; only
		// the balance thresholds are checked.
		FireOnCoinsChangedEvent(_userData.Coins);
	}

	public static NextLevelData GetNextLevel(int currentSeason, int currentLevel)
	{
		NextLevelData nextData = new NextLevelData();
		int next = currentLevel + 1;
		// For example, level 19 of season 3 with season 4 closed stays on season 3, level 19 and
		// is marked locked. In the last season, both IsLastSeason and IsNextSeasonLocked are set.
		if (next < _userData.Seasons[currentSeason].Levels.Length)
		{
			nextData.NextLevel = next;
			nextData.NextSeason = currentSeason;
		}
		else
		{
			int seasonIndex = currentSeason + 1;
			nextData.IsLastSeason = seasonIndex >= _userData.Seasons.Length;
			if (!nextData.IsLastSeason && _userData.Seasons[seasonIndex].IsOpened)
			{
				nextData.NextLevel = 0;
				nextData.NextSeason = seasonIndex;
			}
			else
			{
				nextData.NextLevel = currentLevel;
				nextData.NextSeason = currentSeason;
				nextData.IsNextSeasonLocked = true;
			}
		}

		return nextData;
	}

	public static List<RewardData> GetBagRewards(int bagIndex, int seasonIndex)
	{
		List<RewardData> list = new List<RewardData>();
		// Bags 0, 1 and 2 give 100, 200 and 300 coins, and any other index gives none. Season 0
		// adds only the bag 2 extra, while later seasons also add bonuses for bags 0 and 1.
		int coins = GetBagCoinsReward(bagIndex);
		if (coins > 0)
		{
			list.Add(new RewardData(coins));
		}

		if (seasonIndex >= 1)
		{
			switch (bagIndex)
			{
				case 0:
					list.Add(new RewardData(new List<BonusRewardData>{new BonusRewardData(BonusTypes.Mixer)}));
					break;
				case 1:
					list.Add(new RewardData(new List<BonusRewardData> { new BonusRewardData(BonusTypes.LineVertical), 
						new BonusRewardData(BonusTypes.SingleTile)}));
					break;
				case 2:
					list.Add(new RewardData(7200, true));
					break;
			}
		}
		else
		{
			switch (bagIndex)
			{
				case 0:
					break;
				case 1:
					break;
				case 2:
					list.Add(new RewardData(7200, true));
					break;
			}
		}

		return list;
	}

	public static int GetBagCoinsReward(int bagIndex)
	{
		switch (bagIndex)
		{
			case 0:
				return 100;
			case 1:
				return 200;
			case 2:
				return 300;
		}

		return 0;
	}

	public static void Award(IEnumerable<RewardData> rewards)
	{
		// An empty list returns at once and writes nothing. Otherwise the record is written once,
		// after all entries.
		if (!rewards.Any())
		{
			return;
		}

		foreach (var data in rewards)
		{
			// Each entry is given as one kind only, checked in this order: bonuses, then coins,
			// then unlimited time.
			if (data.IsBonus)
			{
				foreach (var bonusReward in data.Bonuses)
				{
					switch (bonusReward.Type)
					{
						case BonusTypes.SingleTile:
							_userData.Pitchfork += bonusReward.Count;
							break;
						case BonusTypes.LineVertical:
							_userData.Plow += bonusReward.Count;
							break;
						case BonusTypes.Mixer:
							_userData.Tornados += bonusReward.Count;
							break;
					}
				}
			}
			else if (data.Coins > 0)
			{
                int oldCoins = _userData.Coins;
				_userData.Coins += data.Coins;
                // Each coin entry raises its own coin event.
                FireOnCoinsChangedEvent(oldCoins);
			}
			else if (data.IsUnlim)
            {
                UpdateLocalUnlimActionPurchase(data.Time);

                if (PlayerUnlimChanged != null)
                {
                    PlayerUnlimChanged();
                }
            }
		}

		WriteUserData();
	}

	public static int GetEverdayGiftData()
	{
		// Returns -1 once today's gift is taken, and otherwise the gift day from 0 to 6.
		if (_userData.GiftToken)
		{
			return -1;
		}

		return _userData.DayGift;
	}

	public static RewardData ConsumeEveryDayGift(int giftDay)
	{
		int oldGold = _userData.Coins;
		RewardData rewardData = null;
		List<BonusRewardData> bonusData = null;
		// The token is set before the switch, so even an unknown day marks today's gift as taken.
		_userData.GiftToken = true;
		switch (giftDay)
		{
			case 0:
				_userData.Coins += 10;
				rewardData = new RewardData(10);
				break;
			case 1:
				_userData.Coins += 20;
				rewardData = new RewardData(20);
				break;
			case 2:
				// Day 2 stores moves for ConsumeEverydayGiftMoves and returns null, as an unknown
				// day does.
				_userData.ExtraMovesGift = 5;
				break;
			case 3:
				_userData.Coins += 80;
				rewardData = new RewardData(80);
				break;
			case 4:
				_userData.Pitchfork += 1;
				bonusData = new List<BonusRewardData> {new BonusRewardData(BonusTypes.SingleTile)};
				rewardData = new RewardData(bonusData);
				break;
			case 5:
				_userData.Coins += 150;
				rewardData = new RewardData(150);
				break;
			case 6:
				_userData.Plow += 1;
				bonusData = new List<BonusRewardData> {new BonusRewardData(BonusTypes.LineVertical)};
				rewardData = new RewardData(bonusData);
				break;
		}

		WriteUserData();
		// The event fires for every gift day. Days without coins give equal balances, so only the
		// balance thresholds are checked.
		FireOnCoinsChangedEvent(oldGold);
		return rewardData;
	}

	public static int ConsumeEverydayGiftMoves()
	{
		if (_userData.ExtraMovesGift > 0)
		{
			// Hands out the stored moves once and clears them, so a second call returns 0.
			int moves = _userData.ExtraMovesGift;
			_userData.ExtraMovesGift = 0;
			WriteUserData();
			return moves;
		}

		return 0;
	}

	public static void OpenSeason(int season)
	{
		_userData.Seasons[season].IsOpened = true;
		WriteUserData();
	}

	public static bool IsNeedUnlockNextSeason(bool unlock = false)
	{
		OpenedLevelData data = GetOpenedLevel();
		// 166 is the last index of the 167-season array built by ResetProgress. Passing level 19
		// of the opened season means the season after it is still closed.
		bool needUnlock = data.OpenedSeason < 166 && IsLevelPassed(data.OpenedSeason, 19);
		if (needUnlock && unlock)
		{
			Debug.Log("Unlock Season #" + (data.OpenedSeason + 1));
			OpenSeason(data.OpenedSeason + 1);
		}

		return needUnlock;
	}

	public static void ReportPurchaseForAction(float price, PurchaseType type)
	{
		// After the first offer has been bought, every later purchase stamps SpecialActionTime.
		// Before that, only the first offer type sets the flag.
		if (_userData.FistActionPurchased)
		{
			_userData.SpecialActionTime = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss");
		}
		else
		{
			if (type == PurchaseType.ActionFirst)
			{
				_userData.FistActionPurchased = true;
			}
		}

		_userData.TotalPurchased += price;
		WriteUserData();
	}

	public static void OnQuestRewardCompleted()
	{
		int oldCoins = _userData.Coins;
		_userData.Coins += 700;
		FireOnCoinsChangedEvent(oldCoins);
		WriteUserData();
	}

	public static void OnRequestSended()
	{
		int oldCoins = _userData.Coins;
		_userData.Coins += 10;
		FireOnCoinsChangedEvent(oldCoins);
		WriteUserData();
	}

	public static void RefreshUserProgress(SyncHelper helper, SocialPlayerData remoteData)
	{
		// The helper changes the record in place, and the result is saved.
		helper.ChangeUserProgress(_userData, remoteData);
		WriteUserData();
	}

	public static void PrepareMessage(SyncHelper helper, AuthenticationMessage message)
	{
		// The record is only read into the message here, and nothing is saved.
		helper.PrepareMessage(_userData, message.@params);
	}

	public static void ResetProgress()
	{
		// 167 fresh seasons are created, and only the first is opened.
		_userData.Seasons = new PlayerData.Season[167];
		for (int i = 0; i < _userData.Seasons.Length; i++)
		{
			_userData.Seasons[i] = new PlayerData.Season();
		}

		_userData.Seasons[0].IsOpened = true;
		WriteUserData();
	}

    public static void UpdateLocalUnlimActionPurchase(int timeBought)
    {
        // The purchase and last-enter times are both stamped with UTC now, and the seconds are
        // added to the balance.
        _localUnlimJustBuy = true;
        _userData.LastOfferPurchaseTimeLocalUnlim = DateTime.UtcNow.ToString("yyyy.MM.dd HH:mm:ss");
        _userData.LastEnterTimeLocalUnlim = _userData.LastOfferPurchaseTimeLocalUnlim;
        _userData.LocalUnlimUnlimitedSolution = true;
        _userData.LocalUnlimUnlimTimeLeft += timeBought;
        Debug.Log("Unlim status " + _userData.LocalUnlimUnlimTimeLeft);
        WriteUserData();
    }

    public static bool GetLocalUnlimUnlimStatus()
    {
        return _userData.LocalUnlimUnlimitedSolution;
    }

    public static void ClearLocalUnlimStatusThroughMap()
    {
        _userData.LocalUnlimUnlimitedSolution = false;
        _userData.LocalUnlimUnlimTimeLeft = 0;
        // The purchase time is moved back by one day, and the balance and flag are cleared.
        _userData.LastOfferPurchaseTimeLocalUnlim = DateTime.UtcNow.AddDays(-1).ToString("yyyy.MM.dd HH:mm:ss");
        WriteUserData();
    }


    public static void TryReplaceLocalUnlimPurcahaseTime()
    {
        // Runs only while unlimited status is on. It takes the wall-clock seconds since the last
        // stamp off the balance. For example, 7200 s left and a stamp 1800 s old leaves 5400.
        if (!_userData.LocalUnlimUnlimitedSolution)
        {
            return;
        }
        DateTime lastEnterTime;

        // A missing stamp is set to now, so no time is taken off on this call.
        if (_userData.LastEnterTimeLocalUnlim == null || _userData.LastEnterTimeLocalUnlim == string.Empty)
        {
            Debug.Log("FormatException");
            lastEnterTime = DateTime.UtcNow;
            _userData.LastEnterTimeLocalUnlim = lastEnterTime.ToString("yyyy.MM.dd HH:mm:ss");
        }
		else if (_localUnlimJustBuy)
		{
			lastEnterTime = DateTime.UtcNow;
			_userData.LastEnterTimeLocalUnlim = lastEnterTime.ToString("yyyy.MM.dd HH:mm:ss");
			_localUnlimJustBuy = false;
        }
        else
		{
			lastEnterTime = DateTime.Parse(_userData.LastEnterTimeLocalUnlim);
		}
		// The comparison re-parses the stored string with the current culture. After the branches
		// above, it reflects any stamp refreshed there.
		int comparationTimeResult = DateTime.Compare(DateTime.UtcNow, DateTime.Parse(_userData.LastEnterTimeLocalUnlim));
		// A stamp later than the clock means the clock went back. In that case the status is
		// reported and cleared instead of adding time.
		if (comparationTimeResult < 0)
        {
            SendUnlimCheaterDetectedData();
			_userData.LastOfferPurchaseTimeLocalUnlim = DateTime.UtcNow.ToString("yyyy.MM.dd HH:mm:ss");
            _userData.LastEnterTimeLocalUnlim = DateTime.UtcNow.ToString("yyyy.MM.dd HH:mm:ss");
            ClearLocalUnlimStatusThroughMap();
        }
        else if (comparationTimeResult > 0)
        {
            TimeSpan span = DateTime.UtcNow - DateTime.Parse(_userData.LastEnterTimeLocalUnlim);
            int secondspassed = (int)span.TotalSeconds;
            // Subtracts whole seconds only; fractions of a second are dropped.
            _userData.LocalUnlimUnlimTimeLeft -= secondspassed;
            _userData.LastEnterTimeLocalUnlim = DateTime.UtcNow.ToString("yyyy.MM.dd HH:mm:ss");
            WriteUserData();
        }
    }

    public static void RefreshLocalUnlimLastEnterTime()
    {
        // Restarts the elapsed-time measurement, so time before this call is not taken off the
        // balance.
        _userData.LastEnterTimeLocalUnlim = DateTime.UtcNow.ToString("yyyy.MM.dd HH:mm:ss");
        WriteUserData();
    }

    public static TimeSpan GetLocalUnlimAppEndUnlimTime()
    {
        TimeSpan unlimTime = TimeSpan.FromSeconds(_userData.LocalUnlimUnlimTimeLeft);
        return unlimTime;
    }

    private static void UpdateLocalUnlimTimer()
    {
        // The balance stops at 0, but the unlimited flag is not cleared here.
        if (_userData.LocalUnlimUnlimTimeLeft > 0)
        {
            _userData.LocalUnlimUnlimTimeLeft--;
        }
    }

	public static void ResetPricesOfTroubles()
	{
		// Clears both bribe counters; the recorded attempt prices are left as they are.
		bribeExplosiveTimes = 0;
		bribeSnailsTimes = 0;
	}

	public static void CheckForFirstLevelDone(int season,int level)
	{
		if (season == 0 && level == 0)
		{
			firstLevelPassed = true;
		}
	}

	private static void SendAdAwardData(int adCounter)
	{
		AppController instance = AppController.GetInstance();
		AnalyticsEvent e = new AnalyticsEvent();
		e.event_id = "10.34";
		e.event_name = "paid ad";
		e.event_category = "app gift";
		e.event_label = "get coins";
		e.event_count = adCounter;
		e.coin_operations = 50;
		e.screen = "UnityAds2";
		// value6 is 1 when AdHelper.PlayerWithCash() is true and 0 otherwise. The other two ad
		// reports set it the same way.
		e.value6 = AppController.GetInstance().AdHelper.PlayerWithCash() ? 1 : 0;
		instance.AnalyticsSender.SendEvent(e);
	}

	private static void SendVideoGiftMovesData()
	{
		AppController instance = AppController.GetInstance();
		AnalyticsEvent e = new AnalyticsEvent();
		e.event_id = "3.6";
		e.event_name = "paid ad for moves";
		e.event_category = "app gift";
		e.event_label = "get moves";
		e.event_value = 3;
		e.value6 = AppController.GetInstance().AdHelper.PlayerWithCash() ? 1 : 0;
		e.screen = "UnityAds2";
		e.event_value = 3;
		instance.AnalyticsSender.SendEvent(e);
	}

	private static void SendVideoGiftLivesData()
	{
		AppController instance = AppController.GetInstance();
		AnalyticsEvent e = new AnalyticsEvent();
		e.event_id = "5.7";
		e.event_name = "paid ad for attempts";
		e.event_category = "app gift";
		e.event_label = "get attempts";
		e.event_value = 1;
		e.screen = "UnityAds2";
		e.value6 = AppController.GetInstance().AdHelper.PlayerWithCash() ? 1 : 0;
		instance.AnalyticsSender.SendEvent(e);
	}

    private static void SendUnlimCheaterDetectedData()
    {
        AppController instance = AppController.GetInstance();
        AnalyticsEvent e = new AnalyticsEvent();
        e.event_id = "10.52";
        e.event_name = "paid ad for attempts";
        e.event_category = "system";
        e.event_label = "drop unlim";
		// Reports the remaining balance in whole hours, computed before the balance is cleared.
		e.value6 = (int) (_userData.LocalUnlimUnlimTimeLeft/3600f);

		instance.AnalyticsSender.SendEvent(e);
    }

	#region Random Block Rate Window

	public static void RequestBlockRateWindow()
	{
		// The count rises to 3 and stays there. At 3, IsCanShowRateWindow returns false.
		if (_userData.RateWindowBlock >= 3)
		{
			_userData.RateWindowBlock = 3;
		}
		else
		{
			_userData.RateWindowBlock++;
		}

		WriteUserData();
	}

	public static void RateWasDone()
	{
		// Jumps straight to 3, which stops the rate window.
		_userData.RateWindowBlock = 3;
		WriteUserData();
	}

	public static bool IsCanShowRateWindow()
	{
		// Each call advances the counter, even when it returns false.
		gameSessionCounter++;
        int sessionInTen = gameSessionCounter % 10;
        // True on the 10th, 20th and later tenth calls while the block is below 3. For example,
        // the 10th call returns true and the 11th returns false.
        if (gameSessionCounter > 9 && sessionInTen == 0 && _userData.RateWindowBlock < 3)
		{
			return true;
		}

		return false;
	}

	#endregion

	public static bool CheckShowPathNotes()
	{
		var version = new System.Version("1.13.0");
		// System.Version compares component by component. A player below this version with season
		// 2 open is shown the notes until AwardPathNotesCoins stores the version. Without season
		// 2, the version is stored at once.
		if (_userData.LastPathNotesVersion < version)
		{
			if (IsSeasonOpened(2))
			{
				return true;
			}
			else
			{
				_userData.LastPathNotesVersion = version;
				WriteUserData();
			}
		}

		return false;
	}

	public static int GetPathNotesCoins()
	{
		var lastDay = (DateTime.Now - _userData.LastPurchaseTime).TotalDays;
		// 1000 coins when the last purchase was less than 30 days ago, and otherwise 500.
		return lastDay < 30 ? 1000 : 500;
	}

	public static void AwardPathNotesCoins()
	{
		int coins = GetPathNotesCoins();
		int oldCoins = _userData.Coins;
		_userData.Coins += coins;
		var version = new System.Version("1.13.0");
		// Storing the version makes CheckShowPathNotes return false from now on.
		_userData.LastPathNotesVersion = version;
		WriteUserData();
		FireOnCoinsChangedEvent(oldCoins);
	}

    #region Ad Logging

    public static bool AdVideoDebug = true;

    #endregion

    public static bool IsNewPlayer()
    {
        var v111 = new System.Version("1.11.0");
        // New means installed at 1.11.0 or later. Saves recorded as 1.0 by CheckNewPlayer count as
        // old.
        return _userData.InstallAtVersion >= v111;
    }

    private static void CheckNewPlayer(bool isFirstTimeLaunch)
    {
        // Application.version must parse as a System.Version, or the constructor throws.
        var current = new System.Version(Application.version);
        var initial = new System.Version();
        // An empty Version marks an install version that has not been set yet. A first launch
        // records the current version, while an existing save records 1.0. Once set, the version
        // is not changed again.
        if (_userData.InstallAtVersion == initial)
        {
			if (isFirstTimeLaunch)
            {
                _userData.InstallAtVersion = current;
            }
            else
            {
                _userData.InstallAtVersion = new System.Version(1, 0);
            }
            WriteUserData();
        }

    }
}
