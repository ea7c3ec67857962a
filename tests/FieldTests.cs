// The field: a won and a lost level through the game scene as AppController builds it, then the
// rules they rest on (chain validity, super tile from a long chain, refill, goal counting), then
// one short test a board piece on a small level of the test's own.
using System.Collections.Generic;
using System.Linq;
using Data.Seasons;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class FieldTests
{
	/// <summary>
	/// A level of the test's own: rows of the board ('.' a tile of the colours given), goals, moves.
	/// </summary>
	private static SeasonLevel Level(string[] field, Dictionary<TaskType, int> tasks, int moves, params ColorType[] colors)
	{
		var level = new SeasonLevel { field = field, tasks = tasks };
		level.terms = new LevelTerms { bronze = 100, silver = 300, gold = 100000, moves = moves };
		foreach (var color in colors)
		{
			level.colors[color] = 1f;
		}
		return level;
	}

	private static readonly string[] Full = { "........", "........", "........", "........", "........", "........", "........", "........" };

	/// <summary>
	/// Starts the game, leaves the map and builds the game scene for the level as
	/// AppController.CreateGameScene does.
	/// </summary>
	private static FieldController Play(SeasonLevel level, int season = 0, int levelNumber = 0)
	{
		var app = TestSupport.Start();
		app.currentSeason = season;
		app.currentLevel = levelNumber;
		SceneManager.LoadScene("game");
		var field = FieldScene.Create(season, levelNumber, level);
		TestSupport.Run(0.5f);
		return field;
	}

	private static void Chain(FieldController field, params int[] cells)
	{
		Input.SetMouseButton(0, true);
		var first = field.GetBaseItem(new ItemCoords(cells[0], cells[1])).gameObject;
		Engine.SendMouse(first, "OnMouseDown");
		TestSupport.Run(TestSupport.Step);
		for (int k = 2; k < cells.Length; k += 2)
		{
			Engine.SendMouse(field.GetBaseItem(new ItemCoords(cells[k], cells[k + 1])).gameObject, "OnMouseEnter");
			TestSupport.Run(TestSupport.Step);
		}
		Input.SetMouseButton(0, false);
		Engine.SendMouse(first, "OnMouseUp");
		TestSupport.Run(TestSupport.Step);
	}

	private static bool Settle(FieldController field)
	{
		return TestSupport.RunUntil(() => !field.GetInputLockedState() || field.TaskController.IsEnded(), 20f);
	}

	private static T Find<T>() where T : Object
	{
		return Object.FindObjectOfType<T>();
	}

	[Fact]
	public void WonLevelShowsWinWindowAndSavesStars()
	{
		var field = Play(Level(Full, new Dictionary<TaskType, int> { { TaskType.TileRed, 6 } }, 5, ColorType.Red));
		Chain(field, 0, 7, 1, 7, 2, 7);
		Assert.True(Settle(field));
		Assert.Equal(3, field.TaskController.GetTaskCount(TaskType.TileRed));
		Chain(field, 0, 7, 1, 7, 2, 7);
		Assert.True(TestSupport.RunUntil(() => Find<WinLevelWindow>() != null, 20f), "no win window");
		Assert.True(field.TaskController.IsWon());
		Assert.True(field.GetInputLockedState());
		Assert.True(UserDataHolder.GetStarsForLevel(0, 0) >= 1);
		Assert.Equal(field.TaskController.GetPoints(), UserDataHolder.GetScoreForLevel(0, 0));
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void LostLevelShowsEndMovesWindow()
	{
		var field = Play(Level(Full, new Dictionary<TaskType, int> { { TaskType.TileRed, 20 } }, 1, ColorType.Red));
		Chain(field, 0, 0, 0, 1, 0, 2);
		Assert.True(TestSupport.RunUntil(() => Find<EndMovesWindow>() != null, 20f), "no end-moves window");
		Assert.Equal(0, field.TaskController.GetCurrentMoves());
		Assert.False(field.TaskController.IsWon());
		Assert.True(field.GetInputLockedState());
		Assert.Equal(0, UserDataHolder.GetStarsForLevel(0, 0));
	}

	[Fact]
	public void ShortOrMixedChainIsRefused()
	{
		var rows = new[] { "rrgg....", "........", "........", "........", "........", "........", "........", "........" };
		var field = Play(Level(rows, new Dictionary<TaskType, int> { { TaskType.TileRed, 20 } }, 10, ColorType.Blue));
		Chain(field, 0, 0, 1, 0);
		Chain(field, 0, 0, 1, 0, 2, 0, 3, 0);
		Settle(field);
		Assert.Equal(10, field.TaskController.GetCurrentMoves());
		Assert.Equal(20, field.TaskController.GetTaskCount(TaskType.TileRed));
		Assert.Equal(ItemType.TileGreen, field.GetBaseItem(new ItemCoords(2, 0)).Type);
	}

	[Fact]
	public void LongChainLeavesSuperTileAndBoardRefills()
	{
		var field = Play(Level(Full, new Dictionary<TaskType, int> { { TaskType.TileRed, 50 } }, 10, ColorType.Red));
		Chain(field, 0, 7, 1, 7, 2, 7, 3, 7);
		Assert.True(Settle(field));
		var center = (Tile)field.GetBaseItem(new ItemCoords(3, 7));
		Assert.Equal(FigureType.LongHorizontal, center.GetSuperType());
		Assert.Equal(46, field.TaskController.GetTaskCount(TaskType.TileRed));

		Chain(field, 0, 7, 0, 6, 1, 6, 2, 6);
		Assert.True(Settle(field));
		Assert.Equal(FigureType.Cross, ((Tile)field.GetBaseItem(new ItemCoords(2, 6))).GetSuperType());

		// Every cell holds a tile again, at its own place.
		for (int i = 0; i < 8; i++)
		{
			for (int j = 0; j < 8; j++)
			{
				var item = field.GetBaseItem(new ItemCoords(i, j));
				Assert.IsType<Tile>(item);
				Assert.Equal(BaseItem.GetLocalPosition(new ItemCoords(i, j)), item.transform.localPosition);
			}
		}
	}

	[Fact]
	public void FiveInLineMakesButterflyThatTakesItsColour()
	{
		var rows = new[] { "........", "........", "........", "........", "........", "........", "gggggr..", "rrrrr..." };
		var field = Play(Level(rows, new Dictionary<TaskType, int> { { TaskType.TileBlue, 50 } }, 10, ColorType.Blue));
		Chain(field, 0, 7, 1, 7, 2, 7, 3, 7, 4, 7);
		Assert.True(Settle(field));
		Assert.Equal(ItemType.SuperLongTile, field.GetBaseItem(new ItemCoords(4, 7)).Type);

		// The greens fell into the row; the butterfly joins a green chain and takes every green
		// tile with it.
		Assert.Equal(ItemType.TileGreen, field.GetBaseItem(new ItemCoords(3, 7)).Type);
		Chain(field, 4, 7, 3, 7, 2, 7);
		Assert.True(Settle(field));
		Assert.Equal(0, field.GetTileCount(ItemType.TileGreen));
		Assert.Equal(8, field.TaskController.GetCurrentMoves());
	}

	[Fact]
	public void GoalCountsDownOnTaskPanel()
	{
		var rows = new[] { "........", "........", "........", "........", "........", "........", "........", "yyy....." };
		var field = Play(Level(rows, new Dictionary<TaskType, int> { { TaskType.TileYellow, 5 }, { TaskType.TileRed, 1 } }, 10, ColorType.Blue));
		Chain(field, 0, 7, 1, 7, 2, 7);
		Assert.True(Settle(field));
		Assert.Equal(2, field.TaskController.GetTaskCount(TaskType.TileYellow));
		Assert.Contains(Engine.Objects, go => go != null && go.activeInHierarchy && go.GetComponent<TextMesh>() != null
			&& go.GetComponent<TextMesh>().text == "2" && go.transform.parent != null && go.transform.parent.GetComponent<TaskPanelNode>() != null);
		Assert.Equal(3 * TaskController.POINTS_PER_TILE, field.TaskController.GetPoints());
	}
}
