// Map jobs through the game as the engine starts it: what the map shows on load (the next season's
// opening, the bag that a win opened, the path notes, the daily gift), the old version's save merged
// at the first start, and the day streak achievement.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Drives the game through TestSupport.Start, which with freshData false starts again over the data
/// already saved, and checks what the map opens after wins, an edited save or a clock shift. State
/// is set through UserDataHolder calls or by editing the saved JSON in PlayerPrefs with SetSaved
/// and PlayerTests.ShiftSavedTime, and the tests restart after each edit so the game reads it.
/// Windows are found with FindObjectOfType and pressed by button name through TestSupport.Click.
/// </summary>
public class MapTests
{
	/// <summary>Sets a value in the saved player's data, as an older save holds it.</summary>
	private static void SetSaved(string key, string json)
	{
		// Matches the key with its value, a quoted string or everything up to the next comma or
		// closing brace, and writes the given JSON text in its place.
		PlayerPrefs.SetString("user_data", Regex.Replace(PlayerPrefs.GetString("user_data"), "\"" + key + "\":(\"[^\"]*\"|[^,}]*)", "\"" + key + "\":" + json));
		PlayerPrefs.Save();
	}

	private static LevelEndData Win(int season, int level)
	{
		// Three stars on every win, so each win adds three stars toward the bags.
		return new LevelEndData { IsWin = true, Season = season, LevelNumber = level, Stars = 3, Points = 3000 };
	}

	[Fact]
	public void WinningTheLastLevelOpensTheNextSeason()
	{
		TestSupport.Start();
		// Wins levels 0 to 18, so the restarted map offers 19, the last level of season 0.
		for (int level = 0; level < 19; level++)
		{
			UserDataHolder.EndBattle(Win(0, level));
		}
		var app = TestSupport.Start(freshData: false);
		Assert.Equal(19, app.currentLevel);
		TestSupport.WinOfferedLevel(app, 3);
		Assert.True(WindowsTests.IsOpen(UnityEngine.Object.FindObjectOfType<OpenSeasonWindow>()));
		Assert.Null(UnityEngine.Object.FindObjectOfType<LevelStartWindow>());

		TestSupport.Click("ActionButton");
		Assert.Null(UnityEngine.Object.FindObjectOfType<OpenSeasonWindow>());
		app.LoadSceneAsync("map");
		TestSupport.Run(0.5f);
		Assert.Equal(1, app.currentSeason);
		Assert.Equal(0, app.currentLevel);
		TestSupport.Click("playButton");
		Assert.True(TestSupport.RunUntil(() => SceneManager.GetActiveScene().name == "game"));
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void ABagOpenedByAWinIsShownOnce()
	{
		var app = TestSupport.Start();
		// Six three-star wins make 18 stars, and the offered level 0 brings the 21 of 20 that the
		// hint shows.
		for (int level = 1; level < 7; level++)
		{
			UserDataHolder.EndBattle(Win(0, level));
		}
		TestSupport.WinOfferedLevel(app, 3);
		var bag = UnityEngine.Object.FindObjectOfType<MapBagHintWindow>();
		Assert.True(WindowsTests.IsOpen(bag));
		Assert.Contains("21/20", WindowsTests.Texts(bag));

		// Reloading the map shows the level window and no hint, so the bag is shown once.
		app.LoadSceneAsync("map");
		TestSupport.Run(0.5f);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<LevelStartWindow>());
		Assert.Null(UnityEngine.Object.FindObjectOfType<MapBagHintWindow>());
	}

	[Fact]
	public void PathNotesShowForAnOlderSaveAndPayOnce()
	{
		TestSupport.Start();
		UserDataHolder.OpenSeason(2);
		// An older path notes version in the save makes the window open at the next start.
		SetSaved("last_path_notes_version", "\"1.12.0\"");
		TestSupport.Start(freshData: false);
		Assert.True(WindowsTests.IsOpen(UnityEngine.Object.FindObjectOfType<PathNotesWindow>()));

		TestSupport.Click("_takeButton");
		Assert.Equal(650, UserDataHolder.GetCoins());
		// No window at a further start shows the notes pay only once.
		TestSupport.Start(freshData: false);
		Assert.Null(UnityEngine.Object.FindObjectOfType<PathNotesWindow>());
	}

	[Fact]
	public void DailyGiftWindowMarksTodayAndGivesItsGift()
	{
		TestSupport.Start();
		// Moving the last visit a day back makes this start the next day.
		PlayerTests.ShiftSavedTime("visit_time", -24 * 3600);
		TestSupport.Start(freshData: false);
		var window = UnityEngine.Object.FindObjectOfType<EveryDayGiftWindow>();
		Assert.Equal(7, window.Nodes.Length);
		string today = LangManager.GetText(LangElement.daily_reward_today);
		Assert.Equal(new[] { 1 }, Enumerable.Range(0, 7).Where(i => WindowsTests.Texts(window.Nodes[i]).Contains(today)));

		TestSupport.Click("TakeButton");
		Assert.False(WindowsTests.IsOpen(window));
		// 150 starting coins plus the 20 the reward window shows.
		Assert.Equal(170, UserDataHolder.GetCoins());
		Assert.Contains("+20", WindowsTests.Texts(UnityEngine.Object.FindObjectOfType<RewardWindow>()));
	}

	[Fact]
	public void OldSaveIsMergedAtTheFirstStart()
	{
		string dir = TestSupport.Fresh();
		// Base64 of UTF-8 JSON; pitchfork, plow and tornado map to SingleTile, LineVertical and
		// Mixer below.
		string old = "{\"player\":{\"coins\":2500,\"language\":\"ru\",\"boosters\":{\"pitchfork\":4,\"plow\":5,\"tornado\":6},"
			+ "\"levels_complete\":[{\"0\":{\"score\":2000,\"stars\":3},\"1\":{\"score\":1800,\"stars\":2}}]}}";
		File.WriteAllText(Path.Combine(dir, "filesauth.data"), Convert.ToBase64String(Encoding.UTF8.GetBytes(old)));
		var app = TestSupport.Start(freshData: false);

		Assert.Equal(2500, UserDataHolder.GetCoins());
		Assert.Equal(4, UserDataHolder.GetBonus(BonusTypes.SingleTile));
		Assert.Equal(5, UserDataHolder.GetBonus(BonusTypes.LineVertical));
		Assert.Equal(6, UserDataHolder.GetBonus(BonusTypes.Mixer));
		Assert.Equal(1800, UserDataHolder.GetScoreForLevel(0, 1));
		// Levels 0 and 1 complete, so the map offers level 2.
		Assert.Equal(2, app.currentLevel);
		Assert.Equal(LangType.RU, LangManager.GetCurrentLanguage());
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void SevenDaysInARowReportTheStreakAchievement()
	{
		TestSupport.Start();
		// A saved streak of six plus a visit one day later makes seven days in a row.
		SetSaved("game_days_streak", "6");
		PlayerTests.ShiftSavedTime("visit_time", -24 * 3600);
		TestSupport.Start(freshData: false);
		Assert.Equal(100, PlayGamesPlatform.Instance.Achievements["ACHIEVEMENT_ID_20"]);
	}
}
