// Map jobs through the game as the engine starts it: what the map shows on load (the next season's
// opening, the bag that a win opened).
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MapTests
{
	private static LevelEndData Win(int season, int level)
	{
		return new LevelEndData { IsWin = true, Season = season, LevelNumber = level, Stars = 3, Points = 3000 };
	}

	[Fact]
	public void WinningTheLastLevelOpensTheNextSeason()
	{
		TestSupport.Start();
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
		for (int level = 1; level < 7; level++)
		{
			UserDataHolder.EndBattle(Win(0, level));
		}
		TestSupport.WinOfferedLevel(app, 3);
		var bag = UnityEngine.Object.FindObjectOfType<MapBagHintWindow>();
		Assert.True(WindowsTests.IsOpen(bag));
		Assert.Contains("21/20", WindowsTests.Texts(bag));

		app.LoadSceneAsync("map");
		TestSupport.Run(0.5f);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<LevelStartWindow>());
		Assert.Null(UnityEngine.Object.FindObjectOfType<MapBagHintWindow>());
	}
}
