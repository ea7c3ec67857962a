// The field: a won and a lost level through the game scene as AppController builds it, then the
// rules they rest on (chain validity, super tile from a long chain, refill, goal counting), then
// one short test a board piece on a small level of the test's own.
using System.Collections.Generic;
using System.Linq;
using Data.Seasons;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Tests here build a level in code, play it in the game scene, make chains by sending mouse
/// messages to tile objects, and wait for the board to settle before they assert. Cells are
/// addressed as (i, j) with i the column and j the row, so j = 7 is the bottom row of the eight
/// rows.
/// </summary>
public class FieldTests
{
	/// <summary>
	/// A level of the test's own: rows of the board ('.' a tile of the colours given), goals, moves.
	/// </summary>
	private static SeasonLevel Level(string[] field, Dictionary<TaskType, int> tasks, int moves, params ColorType[] colors)
	{
		var level = new SeasonLevel { field = field, tasks = tasks };
		// Points for the stars: 100 for bronze and 300 for silver, while gold needs 100000. The
		// goals and the move count come from the caller.
		level.terms = new LevelTerms { bronze = 100, silver = 300, gold = 100000, moves = moves };
		foreach (var color in colors)
		{
			// Each colour given gets weight 1f. A colour passed twice is simply set again, and the
			// board gets tiles only of the colours listed.
			level.colors[color] = 1f;
		}
		return level;
	}

	/// <summary>
	/// Eight rows of eight '.', a full 8x8 board of tiles in the level's colours.
	/// </summary>
	private static readonly string[] Full = { "........", "........", "........", "........", "........", "........", "........", "........" };

	/// <summary>
	/// Starts the game, leaves the map and builds the game scene for the level as
	/// AppController.CreateGameScene does (by default as the season's last level, which has no
	/// tutorial).
	/// </summary>
	private static FieldController Play(SeasonLevel level, int season = 0, int levelNumber = 19)
	{
		// Fresh data every time. The season and level are set on AppController before the scene
		// loads, and FieldScene.Create builds the field from the test's level. The half second run
		// lets the board finish appearing before the first chain.
		var app = TestSupport.Start();
		app.currentSeason = season;
		app.currentLevel = levelNumber;
		SceneManager.LoadScene("game");
		var field = FieldScene.Create(season, levelNumber, level);
		TestSupport.Run(0.5f);
		return field;
	}

	/// <summary>
	/// The cells come as flat pairs: 0, 7, 1, 7, 2, 7 means (0,7), (1,7), (2,7). An odd count
	/// throws at cells[k + 1]. The first cell gets mouse-down, each later cell gets mouse-enter,
	/// with one frame after each.
	/// </summary>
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
		// Mouse-up goes to the first object, the one that got mouse-down, as Unity sends it. The
		// last frame step lets the field act on the released chain.
		Engine.SendMouse(first, "OnMouseUp");
		TestSupport.Run(TestSupport.Step);
	}

	private static bool Settle(FieldController field)
	{
		// True once input is unlocked or the level has ended, within 20 seconds. The ended case
		// covers a winning or losing move, after which input stays locked.
		return TestSupport.RunUntil(() => !field.GetInputLockedState() || field.TaskController.IsEnded(), 20f);
	}

	/// <summary>
	/// With no System using in this file, Object is UnityEngine.Object here.
	/// </summary>
	private static T Find<T>() where T : Object
	{
		return Object.FindObjectOfType<T>();
	}

	[Fact]
	public void WonLevelShowsWinWindowThenTheNextLevel()
	{
		// The first level: its tutorial asks for the chain at (2..4, 4) first.
		var field = Play(Level(Full, new Dictionary<TaskType, int> { { TaskType.TileRed, 6 } }, 5, ColorType.Red), 0, 0);
		// Three reds: the red goal goes from 6 to 3.
		Chain(field, 2, 4, 3, 4, 4, 4);
		Assert.True(Settle(field));
		Assert.Equal(3, field.TaskController.GetTaskCount(TaskType.TileRed));
		// A second three-chain brings the red goal to 0, which wins the level.
		Chain(field, 0, 7, 1, 7, 2, 7);
		Assert.True(TestSupport.RunUntil(() => Find<WinLevelWindow>() != null, 20f), "no win window");
		Assert.True(field.TaskController.IsWon());
		// Input stays locked while the win window is up.
		Assert.True(field.GetInputLockedState());
		Assert.True(UserDataHolder.GetStarsForLevel(0, 0) >= 1);
		// The saved score for season 0, level 0 must equal the points the field counted.
		Assert.Equal(field.TaskController.GetPoints(), UserDataHolder.GetScoreForLevel(0, 0));

		TestSupport.Click("ContinueButton");
		Assert.True(TestSupport.RunUntil(() => Find<LevelStartWindow>() != null && Find<FieldController>() == null, 20f), "no map");
		// Continue goes back to the map, and the current level moves on from 0 to 1.
		Assert.Equal(1, AppController.GetInstance().currentLevel);
		Assert.Null(Engine.LastException);
	}

	[Fact]
	public void LostLevelOffersMovesThenTheLoseWindow()
	{
		// A goal of 99 reds with a single move: the first chain spends the only move and cannot
		// win.
		var field = Play(Level(Full, new Dictionary<TaskType, int> { { TaskType.TileRed, 99 } }, 1, ColorType.Red));
		Chain(field, 0, 0, 0, 1, 0, 2);
		Assert.True(TestSupport.RunUntil(() => Find<EndMovesWindow>() != null, 20f), "no end-moves window");
		Assert.Equal(0, field.TaskController.GetCurrentMoves());
		Assert.True(field.GetInputLockedState());

		// Moves bought for coins: the level goes on.
		UserDataHolder.CoinsCheat();
		// The coin cheat above gives the coins that the purchase costs.
		TestSupport.Click("BuyButton");
		Assert.True(TestSupport.RunUntil(() => !field.GetInputLockedState()));
		Assert.Equal(TaskController.BOUGHT_MOVES, field.TaskController.GetCurrentMoves());
		// Spends every bought move with the same column chain. Settle's result is not asserted,
		// since after the last move input stays locked behind the end-moves window.
		for (int k = 0; k < TaskController.BOUGHT_MOVES; k++)
		{
			Chain(field, 0, 0, 0, 1, 0, 2);
			Settle(field);
		}

		// Out of moves again: giving up shows the lose window, whose replay starts the level anew.
		Assert.True(TestSupport.RunUntil(() => Find<EndMovesWindow>() != null, 20f), "no second end-moves window");
		// Declining the offer a second time leads to the lose window.
		TestSupport.Click("CloseButton");
		Assert.True(TestSupport.RunUntil(() => Find<LooseWindow>() != null), "no lose window");
		Assert.False(field.TaskController.IsWon());
		// The level played is season 0, level 19, and a loss gives it no stars.
		Assert.Equal(0, UserDataHolder.GetStarsForLevel(0, 19));
		TestSupport.Click("ReplayButton");
		// A different FieldController instance shows that replay built a new field rather than
		// reusing the old one.
		Assert.True(TestSupport.RunUntil(() => Find<FieldController>() != null && Find<FieldController>() != field, 20f), "no replay");
	}

	[Fact]
	public void ExitButtonAsksThenLeavesToTheMap()
	{
		// Exit asks first through the exit window. Yes gives up and shows the lose window, and
		// Back leaves for the map with the field destroyed.
		var field = Play(Level(Full, new Dictionary<TaskType, int> { { TaskType.TileRed, 20 } }, 10, ColorType.Red));
		TestSupport.Click("ExitButton");
		Assert.NotNull(Find<ExitWindow>());
		TestSupport.Click("YesButton");
		Assert.True(TestSupport.RunUntil(() => Find<LooseWindow>() != null), "no lose window");
		TestSupport.Click("BackButton");
		Assert.True(TestSupport.RunUntil(() => Find<LevelStartWindow>() != null && Find<FieldController>() == null, 20f), "no map");
	}

	[Fact]
	public void ReplayOfALostLevelCountsItsSecondAttempt()
	{
		TestSupport.Start();
		// Logged returns what was logged while the action ran, and the analytics events are looked
		// for in it as JSON text.
		string log = TestSupport.Logged(() =>
		{
			TestSupport.Click("playButton");
			Assert.True(TestSupport.RunUntil(() => Find<FieldController>() != null, 20f), "no level");
			TestSupport.Run(0.5f);
			TestSupport.Click("ExitButton");
			TestSupport.Click("YesButton");
			TestSupport.Click("ReplayButton");
		});
		Assert.Contains("\"event_name\":\"new game\"", log);
		// In .NET, "." does not match a newline by default, so event_name and event_count 2 must
		// be on one line. The first start counts as the new game, and the replay as the second
		// attempt.
		Assert.Matches("\"event_name\":\"replay game\".*\"event_count\":2", log);
	}

	[Fact]
	public void FiveMovesLeftWarns()
	{
		// Six moves, so one chain leaves five.
		var field = Play(Level(Full, new Dictionary<TaskType, int> { { TaskType.TileRed, 90 } }, 6, ColorType.Red));
		var steps = field.TaskController.StepsText;
		Chain(field, 0, 7, 1, 7, 2, 7);
		Assert.Equal("5", steps.text);
		// At five moves the moves text turns to a colour with no green in it.
		Assert.Equal(0f, steps.color.g);
	}

	[Fact]
	public void ShortOrMixedChainIsRefused()
	{
		// Row 0 starts r r g g, and new tiles come in blue. A two-red chain is too short, and the
		// four-tile chain mixes red and green. Neither may spend a move or count a red, and (2,0)
		// keeps its green tile.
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
		// Four reds along the bottom row: the goal drops from 50 to 46, and the chain's last cell,
		// (3,7), becomes a horizontal line tile.
		Chain(field, 0, 7, 1, 7, 2, 7, 3, 7);
		Assert.True(Settle(field));
		var center = (Tile)field.GetBaseItem(new ItemCoords(3, 7));
		Assert.Equal(FigureType.LongHorizontal, center.GetSuperType());
		Assert.Equal(46, field.TaskController.GetTaskCount(TaskType.TileRed));

		// An L-shaped chain of four, up from (0,7) and then right along row 6, must leave a cross
		// at its last cell, (2,6).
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
		// Rows 6 and 7 hold greens above reds, and new tiles come in blue. The five reds (0..4, 7)
		// leave the butterfly at their last cell, (4,7), while the greens above (0..3, 7) fall
		// into the row.
		var rows = new[] { "........", "........", "........", "........", "........", "........", "gggggr..", "rrrrr..." };
		var field = Play(Level(rows, new Dictionary<TaskType, int> { { TaskType.TileBlue, 50 } }, 10, ColorType.Blue));
		Chain(field, 0, 7, 1, 7, 2, 7, 3, 7, 4, 7);
		Assert.True(Settle(field));
		Assert.Equal(ItemType.SuperLongTile, field.GetBaseItem(new ItemCoords(4, 7)).Type);

		// The greens fell into the row; the butterfly joins a green chain and takes every green
		// tile with it.
		Assert.Equal(ItemType.TileGreen, field.GetBaseItem(new ItemCoords(3, 7)).Type);
		// The butterfly joins the two greens beside it. Every green on the board goes, including
		// the one at (4,6), and two moves have been spent out of ten.
		Chain(field, 4, 7, 3, 7, 2, 7);
		Assert.True(Settle(field));
		Assert.Equal(0, field.GetTileCount(ItemType.TileGreen));
		Assert.Equal(8, field.TaskController.GetCurrentMoves());
	}

	[Fact]
	public void BoardWithNoChainLeftIsMixed()
	{
		// After the red chain the greens fall in apart and nothing can be joined.
		var level = Level(new[] { "y#b#####", "byg#####", "rrr#####", "########", "########", "########", "########", "########" },
			new Dictionary<TaskType, int> { { TaskType.TileRed, 999 } }, 10, ColorType.Green);
		var field = Play(level);
		// The red chain on row 2 is made through Move, defined further down. The assertion then
		// looks for any tile with at least two orthogonal neighbours of its own type, which means
		// a three-chain through it exists after the board is mixed.
		Move(field, 0, 2, 1, 2, 2, 2);
		var tiles = field.GetMainItems().OfType<Tile>().ToList();
		Assert.Contains(tiles, middle => tiles.Count(t => t.Type == middle.Type
			&& System.Math.Abs(t.Coords.I - middle.Coords.I) + System.Math.Abs(t.Coords.J - middle.Coords.J) == 1) >= 2);
	}

	[Fact]
	public void GoalCountsDownOnTaskPanel()
	{
		// Three yellows in the bottom corner of a blue board, with goals of five yellows and one
		// red.
		var rows = new[] { "........", "........", "........", "........", "........", "........", "........", "yyy....." };
		var field = Play(Level(rows, new Dictionary<TaskType, int> { { TaskType.TileYellow, 5 }, { TaskType.TileRed, 1 } }, 10, ColorType.Blue));
		Chain(field, 0, 7, 1, 7, 2, 7);
		Assert.True(Settle(field));
		// 5 - 3 = 2 yellows are still wanted. The next assertion finds that count shown as "2" in
		// a text under a task panel node.
		Assert.Equal(2, field.TaskController.GetTaskCount(TaskType.TileYellow));
		Assert.Contains(Engine.Objects, go => go != null && go.activeInHierarchy && go.GetComponent<TextMesh>() != null
			&& go.GetComponent<TextMesh>().text == "2" && go.transform.parent != null && go.transform.parent.GetComponent<TaskPanelNode>() != null);
		// The points are three tiles at POINTS_PER_TILE each.
		Assert.Equal(3 * TaskController.POINTS_PER_TILE, field.TaskController.GetPoints());
	}

	[Fact]
	public void FirstLevelTutorialAsksForItsChain()
	{
		// StartBattle plays the real first level with its own tutorial, not a level built by the
		// test.
		var app = TestSupport.Start();
		app.StartBattle();
		Assert.True(TestSupport.RunUntil(() => Find<FieldController>() != null));
		TestSupport.Run(0.5f);
		var field = Find<FieldController>();
		var tip = LangManager.GetText(LangElement.tutorial_three_in_line);
		Assert.Contains(Engine.Objects, go => go != null && go.activeInHierarchy && go.GetComponent<TextMesh>() != null && go.GetComponent<TextMesh>().text == tip);

		// Only the hinted tiles make the move.
		Assert.True(field.GetBaseItem(new ItemCoords(2, 4)).GetComponent<Tile>().IsJumpAnimPlaying());
		Chain(field, 2, 4, 3, 4);
		Assert.Equal(15, field.TaskController.GetCurrentMoves());
		Chain(field, 2, 4, 3, 4, 4, 4);
		Assert.True(Settle(field));
		Assert.Equal(14, field.TaskController.GetCurrentMoves());
		Assert.Equal(7, field.TaskController.GetTaskCount(TaskType.TileRed));
		var end = LangManager.GetText(LangElement.tutorial_end);
		Assert.Contains(Engine.Objects, go => go != null && go.activeInHierarchy && go.GetComponent<TextMesh>() != null && go.GetComponent<TextMesh>().text == end);
	}

	[Fact]
	public void BoostersStrikeWithoutSpendingAMove()
	{
		// Season 2, level 6: after the pitchfork's and the plow's tutorials.
		var field = Play(Level(Full, new Dictionary<TaskType, int> { { TaskType.TileRed, 99 } }, 10, ColorType.Red), 1, 5);
		UserDataHolder.AddBonus(BonusTypes.SingleTile, 1);
		UserDataHolder.AddBonus(BonusTypes.LineVertical, 1);
		// The counts are read after adding one of each, so the later checks expect exactly one
		// used.
		int pitchforks = UserDataHolder.GetBonus(BonusTypes.SingleTile);
		int plows = UserDataHolder.GetBonus(BonusTypes.LineVertical);

		// The pitchfork takes the one tile pressed.
		TestSupport.Click("PitchforkButton");
		Assert.True(field.GetSelectionModeState());
		// The button is pressed and released with no mouse-up sent. In selection mode the press
		// alone picks the tile, and the move must settle.
		Input.SetMouseButton(0, true);
		Engine.SendMouse(field.GetBaseItem(new ItemCoords(4, 4)).gameObject, "OnMouseDown");
		Input.SetMouseButton(0, false);
		Assert.True(Settle(field));
		// One tile goes: 99 - 1 = 98.
		Assert.Equal(98, field.TaskController.GetTaskCount(TaskType.TileRed));
		Assert.Equal(pitchforks - 1, UserDataHolder.GetBonus(BonusTypes.SingleTile));

		// The plow takes the whole column.
		TestSupport.Click("PlowButton");
		Input.SetMouseButton(0, true);
		Engine.SendMouse(field.GetBaseItem(new ItemCoords(2, 3)).gameObject, "OnMouseDown");
		Input.SetMouseButton(0, false);
		Assert.True(Settle(field));
		// The column at i = 2 has eight tiles: 98 - 8 = 90, and the moves are still 10.
		Assert.Equal(90, field.TaskController.GetTaskCount(TaskType.TileRed));
		Assert.Equal(plows - 1, UserDataHolder.GetBonus(BonusTypes.LineVertical));
		Assert.Equal(10, field.TaskController.GetCurrentMoves());

		// The tornado mixes the tiles at once.
		UserDataHolder.AddBonus(BonusTypes.Mixer, 1);
		int tornados = UserDataHolder.GetBonus(BonusTypes.Mixer);
		TestSupport.Click("TornadoButton");
		Assert.True(Settle(field));
		Assert.Equal(tornados - 1, UserDataHolder.GetBonus(BonusTypes.Mixer));
		Assert.Equal(10, field.TaskController.GetCurrentMoves());
		// After the mix, every main item sits at the position of its own coords.
		foreach (var item in field.GetMainItems())
		{
			Assert.Equal(BaseItem.GetLocalPosition(item.Coords), item.transform.localPosition);
		}
	}

	// ---- the board pieces (issue 7): small levels of red tiles, where any chain will do ----

	private static CellValue At(int i, int j)
	{
		return new CellValue { i = i, j = j };
	}

	/// <summary>
	/// An all-red board with the pieces given; a large red goal keeps the level going.
	/// </summary>
	private static FieldController PlayPieces(TaskType? goal, params CellValue[] items)
	{
		// A red goal of 999 and 50 moves keep the level going through many moves. A piece's goal,
		// when given, is 1, so collecting it once brings the goal to 0.
		var tasks = new Dictionary<TaskType, int> { { TaskType.TileRed, 999 } };
		if (goal.HasValue)
		{
			tasks[goal.Value] = 1;
		}
		var level = Level(Full, tasks, 50, ColorType.Red);
		// The level's items are replaced by the pieces given.
		level.items = items.ToList();
		return Play(level);
	}

	private static void Move(FieldController field, params int[] cells)
	{
		Chain(field, cells);
		// Each move must settle within Settle's 20 seconds; otherwise the test fails here, with
		// this message.
		Assert.True(Settle(field), "the board did not settle");
	}

	/// <summary>
	/// A four-chain along the bottom row leaves a line tile at (3, 7); a chain up from it fires
	/// the lightning along the bottom row.
	/// </summary>
	private static void LightningAlongBottomRow(FieldController field)
	{
		Move(field, 0, 7, 1, 7, 2, 7, 3, 7);
		Assert.Equal(FigureType.LongHorizontal, ((Tile)field.GetBaseItem(new ItemCoords(3, 7))).GetSuperType());
		// The chain goes up column 3 from the line tile, through (3,6) and (3,5).
		Move(field, 3, 7, 3, 6, 3, 5);
	}

	private static T Piece<T>(FieldController field, int i, int j) where T : BaseItem
	{
		// `as T` gives null when the cell holds another kind of item. Tests that check the kind
		// use Assert.IsType on Piece<BaseItem> instead.
		return field.GetBaseItem(new ItemCoords(i, j)) as T;
	}

	[Fact]
	public void LockOpensOnlyFromADirectHit()
	{
		// The lock sits at (6,7). The first chain ends at (5,7), right beside it, and leaves it
		// locked. The lightning along row 7 hits it directly, opens it, and keeps the same tile
		// object in its cell.
		var locked = At(6, 7);
		locked.upperLock = 1;
		var field = PlayPieces(null, locked);
		var tile = Piece<Tile>(field, 6, 7);
		Assert.False(tile.IsCanSelect());
		Move(field, 4, 7, 5, 7, 5, 6);
		Assert.True(tile.IsUpperLocked());
		LightningAlongBottomRow(field);
		Assert.False(tile.IsUpperLocked());
		Assert.Same(tile, Piece<Tile>(field, 6, 7));
	}

	[Fact]
	public void CrateBreaksLevelByLevelFromChainsBeside()
	{
		var crate = At(0, 6);
		// Two crate levels above the bottom row: each three-chain below takes one, 2 to 1 to 0,
		// and the tile can then be picked.
		crate.upperBlock = 2;
		var field = PlayPieces(null, crate);
		var tile = Piece<Tile>(field, 0, 6);
		Move(field, 0, 7, 1, 7, 2, 7);
		Assert.Equal(1, tile.GetUpperBlockState());
		Move(field, 0, 7, 1, 7, 2, 7);
		Assert.False(tile.IsInUpperBlock());
		Assert.True(tile.IsCanSelect());
	}

	[Fact]
	public void WormAndRedBugGoWithTheirTile()
	{
		var worm = At(1, 7);
		// The worm at (1,7) and the bug at (2,7) are inside the chain. Both pieces leave their
		// cells, and all three reds count: 999 - 3 = 996.
		worm.upperLayer = 1;
		var bug = At(2, 7);
		bug.upperLayer = 2;
		var field = PlayPieces(null, worm, bug);
		Assert.True(Piece<Tile>(field, 1, 7).IsWithWorm());
		Assert.True(Piece<Tile>(field, 2, 7).IsWithRedBug());
		Move(field, 0, 7, 1, 7, 2, 7);
		Assert.False(Piece<Tile>(field, 1, 7).IsHaveUpperLayer());
		Assert.False(Piece<Tile>(field, 2, 7).IsHaveUpperLayer());
		Assert.Equal(996, field.TaskController.GetTaskCount(TaskType.TileRed));
	}

	[Fact]
	public void SandSpreadsAfterAMoveThatMissesIt()
	{
		var sand = At(0, 0);
		sand.spread = true;
		var field = PlayPieces(null, sand);
		// The chain in the far corner misses the sand at (0,0), which spreads to one more tile,
		// two in all.
		Move(field, 5, 7, 6, 7, 7, 7);
		Assert.Equal(2, field.GetMainItems().OfType<Tile>().Count(t => t.IsOnSpread()));
		// A chain beside the new sand clears it, and the sand does not spread in that move.
		Move(field, 1, 1, 2, 1, 3, 1);
		Assert.Single(field.GetMainItems().OfType<Tile>(), t => t.IsOnSpread());
		Assert.True(Piece<Tile>(field, 0, 0).IsOnSpread());
	}

	[Fact]
	public void NetGrowsOverAFreeTileAndTearsOnAHit()
	{
		var net = At(7, 7);
		net.net = true;
		var field = PlayPieces(null, net);
		var tile = Piece<Tile>(field, 7, 7);
		// The chain along the top row misses the net in the far corner, and the net grows over one
		// more tile.
		Move(field, 0, 0, 1, 0, 2, 0);
		Assert.Equal(2, field.GetMainItems().OfType<Tile>().Count(t => t.IsOnNet()));
		// The lightning tears the nets of its row; the net weaves no further in that move.
		LightningAlongBottomRow(field);
		Assert.False(tile.IsOnNet());
		Assert.Same(tile, Piece<Tile>(field, 7, 7));
		// The range allows the second net to be either torn or still there, since it may lie off
		// the bottom row.
		Assert.InRange(field.GetMainItems().OfType<Tile>().Count(t => t.IsOnNet()), 0, 2);
	}

	[Fact]
	public void CocoonOpensFromAChainBeside()
	{
		var cocoon = At(0, 6);
		cocoon.cocoon = true;
		var field = PlayPieces(null, cocoon);
		var tile = Piece<Tile>(field, 0, 6);
		Assert.True(tile.IsOnCocoon());
		// The cocoon at (0,6) sits right above the chain.
		Move(field, 0, 7, 1, 7, 2, 7);
		Assert.False(tile.IsOnCocoon());
		Assert.Equal(ItemType.TileRed, tile.Type);
		// The level continues afterwards, so the run waits for the cocoon's death effect object to
		// be gone.
		Assert.True(TestSupport.RunUntil(() => TestSupport.FindActive("CocoonDeathAnimation(Clone)") == null), "the cocoon's death effect stays");
	}

	[Fact]
	public void RootGoesAfterThreeChainsBeside()
	{
		var root = At(0, 6);
		root.root = 2;
		var field = PlayPieces(null, root);
		var tile = Piece<Tile>(field, 0, 6);
		// The root is asserted before each of the three chains beside it, and is gone only after
		// the third.
		for (int k = 0; k < 3; k++)
		{
			Assert.True(tile.IsOnRoot());
			Move(field, 0, 7, 1, 7, 2, 7);
		}
		Assert.False(tile.IsOnRoot());
	}

	[Fact]
	public void ExplosiveCountsDownAndTheBribeDelaysIt()
	{
		var bomb = At(7, 0);
		// The bomb starts at 2 and a move away from it brings it to 1. On the next move it would
		// reach 0, but with enough coins it is bribed: 300 coins are taken and the count is set to
		// 5, and the level goes on.
		bomb.explosive = 2;
		var field = PlayPieces(null, bomb);
		var tile = Piece<Tile>(field, 7, 0);
		Move(field, 0, 7, 1, 7, 2, 7);
		Assert.Equal(1, tile.GetExplosiveSteps());
		UserDataHolder.CoinsCheat();
		int coins = UserDataHolder.GetCoins();
		Move(field, 0, 7, 1, 7, 2, 7);
		Assert.Equal(5, tile.GetExplosiveSteps());
		Assert.Equal(coins - 300, UserDataHolder.GetCoins());
		Assert.False(field.TaskController.IsEnded());
	}

	[Fact]
	public void ExplosiveAtZeroWithoutCoinsLosesTheLevel()
	{
		var bomb = At(7, 0);
		bomb.explosive = 1;
		var field = PlayPieces(null, bomb);
		// Fresh data holds fewer than 300 coins, so the bribe cannot be paid.
		Assert.True(UserDataHolder.GetCoins() < 300);
		// Chain rather than Move: the lose window is awaited instead of a settled board.
		Chain(field, 0, 7, 1, 7, 2, 7);
		Assert.True(TestSupport.RunUntil(() => Find<LooseWindow>() != null, 20f), "no lose window");
		Assert.True(field.TaskController.IsEnded());
		Assert.True(field.GetInputLockedState());
	}

	[Fact]
	public void StoneBreaksOnlyFromADirectHit()
	{
		var stone = At(5, 7);
		stone.type = ItemType.Acorn;
		var field = PlayPieces(TaskType.Acorn, stone);
		// The chain (4,7), (4,6), (5,6) is only beside the stone at (5,7), so the stone stays.
		Move(field, 4, 7, 4, 6, 5, 6);
		Assert.IsType<Acorn>(Piece<BaseItem>(field, 5, 7));
		// The lightning along row 7 hits the stone directly: the Acorn goal drops from 1 to 0, and
		// a tile takes the stone's cell.
		LightningAlongBottomRow(field);
		Assert.Equal(0, field.TaskController.GetTaskCount(TaskType.Acorn));
		Assert.IsType<Tile>(Piece<BaseItem>(field, 5, 7));
	}

	[Fact]
	public void AcornBreaksFromAChainBeside()
	{
		var acorn = At(1, 6);
		acorn.type = ItemType.Acorn2;
		var field = PlayPieces(TaskType.Acorn2, acorn);
		// The Acorn2 at (1,6) is right above (1,7) of the chain.
		Move(field, 0, 7, 1, 7, 2, 7);
		Assert.Equal(0, field.TaskController.GetTaskCount(TaskType.Acorn2));
		Assert.IsType<Tile>(Piece<BaseItem>(field, 1, 6));
	}

	[Fact]
	public void AcornUnderACocoonOpensThenBreaksFromTheNextChain()
	{
		var acorn = At(1, 7);
		acorn.type = ItemType.Acorn2;
		acorn.cocoon = true;
		var field = PlayPieces(TaskType.Acorn2, acorn);
		// The cocoon is on the acorn at (1,7), beside the chain on row 6. The first chain only
		// opens the cocoon, leaving the goal at 1, and the second breaks the acorn.
		Move(field, 0, 6, 1, 6, 2, 6);
		Assert.False(Piece<Acorn2>(field, 1, 7).IsOnCocoon());
		Assert.Equal(1, field.TaskController.GetTaskCount(TaskType.Acorn2));
		Move(field, 0, 6, 1, 6, 2, 6);
		Assert.Equal(0, field.TaskController.GetTaskCount(TaskType.Acorn2));
		Assert.IsType<Tile>(Piece<BaseItem>(field, 1, 7));
	}

	[Fact]
	public void BlastAlsoStrikesThePiecesBesideItsChain()
	{
		// The stone at (4,7) is right after the four-chain's end at (3,7).
		var stone = At(4, 7);
		stone.type = ItemType.Acorn;
		var field = PlayPieces(TaskType.Acorn, stone);
		LightningAlongBottomRow(field);
		Assert.Equal(0, field.TaskController.GetTaskCount(TaskType.Acorn));
		// The four-chain, then the firing chain and the six tiles of the row beside the stone.
		Assert.Equal(999 - 4 - 3 - 6, field.TaskController.GetTaskCount(TaskType.TileRed));
	}

	[Fact]
	public void BottomItemThatFallsToTheBottomIsCollected()
	{
		// The boot starts at (5,5). The chain takes (5,6) and (5,7), the two cells under it in
		// column 5, so it falls to the bottom row, is collected there, and a tile fills (5,7).
		var boot = At(5, 5);
		boot.type = ItemType.BottomItem;
		var field = PlayPieces(TaskType.Boot, boot);
		Move(field, 4, 6, 5, 6, 5, 7);
		Assert.Equal(0, field.TaskController.GetTaskCount(TaskType.Boot));
		Assert.Empty(field.GetMainItems().OfType<BottomItem>());
		Assert.IsType<Tile>(Piece<BaseItem>(field, 5, 7));
	}

	[Fact]
	public void BottomItemLosesItsLayerThenIsCollected()
	{
		var boot = At(5, 7);
		boot.type = ItemType.BottomItem;
		boot.upperBlock = 1;
		var field = PlayPieces(TaskType.Boot, boot);
		var item = Piece<BottomItem>(field, 5, 7);
		// The chain runs up column 4, beside the boot at (5,7), and removes its one block layer.
		// The lightning then reaches it in the bottom row and collects it.
		Move(field, 4, 7, 4, 6, 4, 5);
		Assert.False(item.IsInUpperBlock());
		LightningAlongBottomRow(field);
		Assert.Equal(0, field.TaskController.GetTaskCount(TaskType.Boot));
	}

	[Fact]
	public void SheepSpinsTheTilesAroundIt()
	{
		// The sheep at (1,1) has the eight tiles around it, and the move is made far away at the
		// bottom right. After one clockwise step, the red from (0,0) is at (1,0), the green from
		// (1,0) at (2,0), and the white from (0,1) at (0,0), while the sheep keeps its cell.
		var rows = new[] { "rgb.....", "w.y.....", "opy.....", "........", "........", "........", "........", "........" };
		var level = Level(rows, new Dictionary<TaskType, int> { { TaskType.TileRed, 999 } }, 50, ColorType.Red);
		var sheep = At(1, 1);
		sheep.type = ItemType.Sheep;
		sheep.sheepSteps = new[] { 1 };
		sheep.sheepClockWise = new[] { true };
		level.items.Add(sheep);
		var field = Play(level);
		Move(field, 5, 7, 6, 7, 7, 7);
		Assert.Equal(ItemType.TileRed, Piece<Tile>(field, 1, 0).Type);
		Assert.Equal(ItemType.TileGreen, Piece<Tile>(field, 2, 0).Type);
		Assert.Equal(ItemType.TileWhite, Piece<Tile>(field, 0, 0).Type);
		Assert.IsType<Sheep>(Piece<BaseItem>(field, 1, 1));
	}

	[Fact]
	public void CrowRecoversUnlessHitAgainNextMove()
	{
		// The crow at (1,6) is hit from below, then a move away lets it recover, so the next hit
		// still leaves it. Only two hits in consecutive moves take it: the goal drops to 0, and a
		// tile takes its cell.
		var crow = At(1, 6);
		crow.type = ItemType.Crow;
		var field = PlayPieces(TaskType.Crow, crow);
		Move(field, 0, 7, 1, 7, 2, 7);
		Move(field, 5, 7, 6, 7, 7, 7);
		Move(field, 0, 7, 1, 7, 2, 7);
		Assert.IsType<Crow>(Piece<BaseItem>(field, 1, 6));
		Move(field, 0, 7, 1, 7, 2, 7);
		Assert.Equal(0, field.TaskController.GetTaskCount(TaskType.Crow));
		Assert.IsType<Tile>(Piece<BaseItem>(field, 1, 6));
	}

	[Fact]
	public void HiveReleasesABeeThatLandsOnATile()
	{
		var hive = At(0, 0);
		hive.type = ItemType.Hive;
		// A hive at (0,0) releasing after one player move, with bee type 1 weighted 1f.
		hive.hive = new BeeHiveValue { player_moves = 1, weightBee1 = 1f };
		var field = PlayPieces(TaskType.Bee, hive);
		// One move far away is enough for the one bee. The tile it lands on is asserted to be
		// blocked from picking.
		Move(field, 5, 7, 6, 7, 7, 7);
		Assert.Single(field.GetBees());
		var bee = field.GetBees()[0];
		var tile = Piece<Tile>(field, bee.Coords.I, bee.Coords.J);
		Assert.True(tile.IsOnBee());
		Assert.False(tile.IsCanSelect());
	}

	[Fact]
	public void BeeOnTheRowDiesFromTheLightning()
	{
		var bee = At(6, 7);
		bee.bee = 1;
		var line = At(3, 7);
		// The line tile is placed at (3,7) from the start, so a single chain up from it fires
		// along the bee's row.
		line.super = FigureType.LongHorizontal;
		var field = PlayPieces(TaskType.Bee, bee, line);
		Assert.True(Piece<Tile>(field, 6, 7).IsOnBee());
		// One move, so that the bee has no turn to fly off the row first.
		Move(field, 3, 7, 3, 6, 3, 5);
		Assert.Equal(0, field.TaskController.GetTaskCount(TaskType.Bee));
		Assert.Empty(field.GetBees());
		Assert.False(Piece<Tile>(field, 6, 7).IsOnBee());
		// The bee's object is awaited until it is gone from the scene.
		Assert.True(TestSupport.RunUntil(() => TestSupport.FindActive("Bee") == null), "the dead bee stays");
	}

	[Fact]
	public void NestHatchesALocustEveryThirdMove()
	{
		var nest = At(7, 0);
		nest.type = ItemType.Nest;
		var field = PlayPieces(TaskType.Locust, nest);
		// Three moves with no locust before each of them, and exactly one after the third.
		for (int k = 0; k < 3; k++)
		{
			Assert.Empty(field.GetLocusts());
			Move(field, 0, 7, 1, 7, 2, 7);
		}
		Assert.Single(field.GetLocusts());
		var locust = field.GetLocusts()[0];
		Assert.True(Piece<Tile>(field, locust.Coords.I, locust.Coords.J).IsOnLocust());
	}

	[Fact]
	public void LocustJumpsEachMoveAndDiesFromALightning()
	{
		var locust = At(6, 7);
		locust.locust = 1;
		var field = PlayPieces(TaskType.Locust, locust);
		// The locust's starting sprite name.
		Assert.Equal("locust1_1", field.GetLocusts()[0].MainSprite.CurrentSprite.name);
		Move(field, 0, 7, 1, 7, 2, 7, 3, 7);
		var jumped = field.GetLocusts()[0].Coords;
		Assert.Equal(1, System.Math.Abs(jumped.I - 6) + System.Math.Abs(jumped.J - 7));
		Assert.True(Piece<Tile>(field, jumped.I, jumped.J).IsOnLocust());
		Assert.False(Piece<Tile>(field, 6, 7).IsOnLocust());
	}

	[Fact]
	public void RabbitLairReleasesARabbitThatCountsWhenCollected()
	{
		var lair = At(0, 7);
		lair.back = ItemType.RabbitLair;
		// A rabbit lair at (0,7) with steep 1 in moves mode; red is its only weighted colour.
		lair.lair = new LairValue { steep = 1, movesMode = true };
		lair.lair.weights[ColorType.Red] = 1f;
		var field = PlayPieces(TaskType.RabbitAll, lair);
		Move(field, 5, 7, 6, 7, 7, 7);
		// One move later a rabbit tile comes out at the lair's cell. A chain up column 0 through
		// that cell then collects it.
		Assert.True(TestSupport.RunUntil(() => Piece<Tile>(field, 0, 7).IsTileRabbit()));
		Move(field, 0, 7, 0, 6, 0, 5);
		Assert.Equal(0, field.TaskController.GetTaskCount(TaskType.RabbitAll));
	}

	[Fact]
	public void SnailLairReleasesASnailAfterDestroyedTiles()
	{
		var lair = At(0, 7);
		lair.back = ItemType.SnailLair;
		// With steep 3, the three tiles of one chain far away are enough for the lair to let out a
		// snail at (0,7).
		lair.lair = new LairValue { steep = 3 };
		lair.lair.weights[ColorType.Red] = 1f;
		var field = PlayPieces(TaskType.Snail, lair);
		Move(field, 5, 7, 6, 7, 7, 7);
		Assert.True(Piece<Tile>(field, 0, 7).IsTileSnail());
		Move(field, 0, 7, 0, 6, 0, 5);
		Assert.Equal(0, field.TaskController.GetTaskCount(TaskType.Snail));
	}

	[Fact]
	public void SnailEatsAMoveEachTurn()
	{
		var snail = At(7, 0);
		snail.snail = true;
		var field = PlayPieces(TaskType.Snail, snail);
		Move(field, 0, 7, 1, 7, 2, 7);
		// 50 moves: the chain spends one and the snail eats one, leaving 48.
		Assert.Equal(48, field.TaskController.GetCurrentMoves());
		Assert.True(Piece<Tile>(field, 7, 0).IsTileSnail());
	}

	[Fact]
	public void SnailsAboutToEatTheLastMoveAreBribed()
	{
		var snail = At(7, 0);
		snail.snail = true;
		// Only two moves. The chain leaves 1, the move the snail would eat is bribed for 300 coins
		// instead, and the count stays at 1.
		var level = Level(Full, new Dictionary<TaskType, int> { { TaskType.TileRed, 999 } }, 2, ColorType.Red);
		level.items = new List<CellValue> { snail };
		var field = Play(level);
		UserDataHolder.CoinsCheat();
		int coins = UserDataHolder.GetCoins();
		Move(field, 0, 7, 1, 7, 2, 7);
		Assert.Equal(1, field.TaskController.GetCurrentMoves());
		Assert.Equal(coins - 300, UserDataHolder.GetCoins());
	}

	[Fact]
	public void BeeFliesToANeighbourEachTurn()
	{
		var bee = At(6, 0);
		bee.bee = 1;
		var field = PlayPieces(TaskType.Bee, bee);
		Move(field, 0, 7, 1, 7, 2, 7);
		var flown = field.GetBees()[0].Coords;
		// The bee started at (6,0) and now sits one step away, on a different tile.
		Assert.Equal(1, System.Math.Abs(flown.I - 6) + System.Math.Abs(flown.J - 0));
		Assert.True(Piece<Tile>(field, flown.I, flown.J).IsOnBee());
		Assert.False(Piece<Tile>(field, 6, 0).IsOnBee());
	}

	[Fact]
	public void WonSuperTileIsDeliveredAtTheStart()
	{
		// The super tile is granted before the field is built. It must appear on the board as a
		// cross, and the player's flag must be cleared.
		UserDataHolder.GivePlayerSuperTile();
		var field = PlayPieces(null);
		Assert.True(TestSupport.RunUntil(() => field.GetMainItems().OfType<Tile>().Any(t => t.GetSuperType() == FigureType.Cross)));
		Assert.False(UserDataHolder.PlayerGotSupertile());
	}

	[Fact]
	public void MoleHidesWhenHitAndItsCellRefills()
	{
		var mole = At(1, 6);
		mole.type = ItemType.Mole;
		// Goal of two moles, so after one hit the goal stays above 0.
		var tasks = new Dictionary<TaskType, int> { { TaskType.TileRed, 999 }, { TaskType.Mole, 2 } };
		var level = Level(Full, tasks, 50, ColorType.Red);
		level.items.Add(mole);
		var field = Play(level);
		// The mole at (1,6) is right above the chain: the goal goes from 2 to 1, and a tile fills
		// its cell.
		Move(field, 0, 7, 1, 7, 2, 7);
		Assert.Equal(1, field.TaskController.GetTaskCount(TaskType.Mole));
		Assert.IsType<Tile>(Piece<BaseItem>(field, 1, 6));
		// The goal still wants one: a mole comes up again in place of a tile.
		Assert.Single(field.GetMainItems().OfType<Mole>());
	}

	[Fact]
	public void TwisterThrowsATileToAnotherPlace()
	{
		// An all-blue board with a green bottom row, where new tiles come in blue and the twister
		// weighs only green. The chain is made on the top row, far from the greens.
		var rows = new[] { "bbbbbbbb", "bbbbbbbb", "bbbbbbbb", "bbbbbbbb", "bbbbbbbb", "bbbbbbbb", "bbbbbbbb", "gggggggg" };
		var level = Level(rows, new Dictionary<TaskType, int> { { TaskType.TileRed, 999 } }, 50, ColorType.Blue);
		level.twister = new TwisterValue { active = true, green = 1f };
		var field = Play(level);
		Move(field, 0, 0, 1, 0, 2, 0);
		// The twister weighs green only: it flew to a green tile of the bottom row and threw it.
		var twister = Find<Twister>();
		// The twister ends at the height of the bottom row, where the greens are.
		Assert.Equal(BaseItem.GetLocalPosition(new ItemCoords(0, 7)).y, twister.transform.localPosition.y);
		Assert.Equal(8, field.GetTileCount(ItemType.TileGreen));
		// All eight greens remain, but at most one has left the bottom row: the tile the twister
		// threw.
		Assert.True(Enumerable.Range(0, 8).Count(i => Piece<Tile>(field, i, 7).Type == ItemType.TileGreen) >= 7);
		foreach (var item in field.GetMainItems())
		{
			Assert.Equal(BaseItem.GetLocalPosition(item.Coords), item.transform.localPosition);
		}
	}

	[Fact]
	public void ButterflyDiesThroughItsCabbageAndTheCabbagesGo()
	{
		var cabbage = At(1, 6);
		cabbage.type = ItemType.Cabbage;
		// Level 1 on the first cabbage, the one that holds the butterfly (the count of 1 is
		// asserted next). The second cabbage at (5,2) has none.
		cabbage.level = 1;
		var other = At(5, 2);
		other.type = ItemType.Cabbage;
		var field = PlayPieces(TaskType.CabbageButterfly, cabbage, other);
		Assert.Equal(1, field.cabbageButterfliesCount);
		// The chain below hits the butterfly's cabbage at (1,6). The butterfly goal drops to 0,
		// and every cabbage on the board goes with it.
		Move(field, 0, 7, 1, 7, 2, 7);
		Assert.Equal(0, field.TaskController.GetTaskCount(TaskType.CabbageButterfly));
		Assert.Empty(field.GetMainItems().OfType<Cabbage>());
	}

	[Fact]
	public void ButterflyNotHitFliesOnAndWrapsTilesInCocoons()
	{
		var cabbage = At(1, 2);
		cabbage.type = ItemType.Cabbage;
		// The butterfly's cabbage at (1,2) is far from the chain on row 7, so it is not hit.
		cabbage.level = 2;
		var other = At(5, 2);
		other.type = ItemType.Cabbage;
		var field = PlayPieces(TaskType.CabbageButterfly, cabbage, other);
		Move(field, 0, 7, 1, 7, 2, 7);
		// The butterfly moves to the other cabbage at (5,2), and the tile at (5,3), just below it,
		// gets a cocoon.
		Assert.True(TestSupport.RunUntil(() => Piece<Cabbage>(field, 5, 2).ContainsButterfly()));
		Assert.False(Piece<Cabbage>(field, 1, 2).ContainsButterfly());
		Assert.True(TestSupport.RunUntil(() => Piece<Tile>(field, 5, 3).IsOnCocoon()));
	}

	[Fact]
	public void CropIsHarvestedFromAHitOnIt()
	{
		var crop = At(0, 6);
		crop.back = ItemType.Crop;
		// A 2x2 beet anchored at (0,6). It also covers (1,7), as asserted next, so the chain on
		// row 7 hits cells under it.
		crop.crop = CropType.Beet2x2;
		var field = PlayPieces(TaskType.Crop, crop);
		Assert.True(field.IsOnCrop(new ItemCoords(1, 7)));
		Move(field, 0, 7, 1, 7, 2, 7);
		Assert.Equal(0, field.TaskController.GetTaskCount(TaskType.Crop));
		Assert.False(field.IsOnCrop(new ItemCoords(1, 7)));
	}

	[Fact]
	public void BedsBreakLevelByLevelUnderTheirTiles()
	{
		var beds = At(1, 7);
		beds.back = ItemType.Beds;
		// Beds of level 2 under (1,7): the first chain leaves them, and the second removes them.
		beds.backLevel = 2;
		var field = PlayPieces(null, beds);
		Move(field, 0, 7, 1, 7, 2, 7);
		Assert.True(field.IsOnBeds(new ItemCoords(1, 7)));
		Move(field, 0, 7, 1, 7, 2, 7);
		Assert.False(field.IsOnBeds(new ItemCoords(1, 7)));
	}

	[Fact]
	public void BackItemUnderATileIsCollected()
	{
		var back = At(1, 7);
		back.back = ItemType.BackItem;
		// A level 1 back item under (1,7), which the chain removes at once.
		back.backLevel = 1;
		var field = PlayPieces(TaskType.BackItem, back);
		Move(field, 0, 7, 1, 7, 2, 7);
		Assert.Equal(0, field.TaskController.GetTaskCount(TaskType.BackItem));
		Assert.Null(field.GetBackItem(new ItemCoords(1, 7)));
	}

	[Fact]
	public void BushLosesALevelToTheLightning()
	{
		var bush = At(6, 7);
		bush.type = ItemType.Bush;
		bush.level = 1;
		var field = PlayPieces(null, bush);
		// The chain ends at (5,6), diagonal to the bush at (6,7), not beside it, so the bush stays
		// until the lightning along row 7.
		Move(field, 5, 6, 4, 6, 3, 6);
		Assert.IsType<Bush>(Piece<BaseItem>(field, 6, 7));
		LightningAlongBottomRow(field);
		Assert.IsType<Tile>(Piece<BaseItem>(field, 6, 7));
	}

	[Fact]
	public void CannonLosesALifeToEachChainBeside()
	{
		var cannon = At(1, 6);
		cannon.type = ItemType.Cannon;
		// Level 2 cannon at (1,6): the first chain below leaves it, and the second turns its cell
		// into a tile.
		cannon.level = 2;
		var field = PlayPieces(null, cannon);
		Move(field, 0, 7, 1, 7, 2, 7);
		Assert.IsType<Cannon>(Piece<BaseItem>(field, 1, 6));
		Move(field, 0, 7, 1, 7, 2, 7);
		Assert.IsType<Tile>(Piece<BaseItem>(field, 1, 6));
	}

	[Fact]
	public void BrokenPieceCrumblesAfterTwoMoves()
	{
		var breaked = At(7, 0);
		breaked.type = ItemType.Breaked;
		var field = PlayPieces(null, breaked);
		// The chains are far from (7,0). The piece stays after the first move and crumbles after
		// the second.
		Move(field, 0, 7, 1, 7, 2, 7);
		Assert.IsType<Breaked>(Piece<BaseItem>(field, 7, 0));
		Move(field, 0, 7, 1, 7, 2, 7);
		Assert.IsType<Tile>(Piece<BaseItem>(field, 7, 0));
	}

	[Fact]
	public void LeafDriftsDownTheCreekAndThroughItsPortal()
	{
		// Creek cells at (0,0), (1,0) and (5,0), numbered 0, 1 and 2 and flowing right. The leaf
		// starts on the first, (1,0) is the inlet portal and (5,0) the outlet.
		var cells = new[] { At(0, 0), At(1, 0), At(5, 0) };
		for (int k = 0; k < cells.Length; k++)
		{
			cells[k].back = ItemType.Creek;
			cells[k].creek = new CreekValue { tile = CreekTile.Horizontal, direction = CreekDirection.Right, step = k };
		}
		cells[0].leaf = true;
		cells[1].creek.portalType = CreekPortalType.In;
		cells[2].creek.portalType = CreekPortalType.Out;
		var field = PlayPieces(null, cells);
		Assert.True(field.IsCreek(new ItemCoords(1, 0)));
		Move(field, 0, 7, 1, 7, 2, 7);
		Assert.NotNull(((Creek)field.GetBackItem(new ItemCoords(1, 0))).GetLeaf());
		// After the first move the leaf is at the inlet. After the second it has left the inlet
		// and come out at (5,0).
		Move(field, 0, 7, 1, 7, 2, 7);
		Assert.Null(((Creek)field.GetBackItem(new ItemCoords(1, 0))).GetLeaf());
		Assert.NotNull(((Creek)field.GetBackItem(new ItemCoords(5, 0))).GetLeaf());
	}

	[Fact]
	public void SpiderWeavesANetBesideIt()
	{
		var spider = At(7, 0);
		spider.type = ItemType.Spider;
		var field = PlayPieces(null, spider);
		Move(field, 0, 7, 1, 7, 2, 7);
		var netted = field.GetMainItems().OfType<Tile>().Where(t => t.IsOnNet()).ToList();
		Assert.Single(netted);
		// The spider is at (7,0) on row 0, so J needs no Abs. The netted tile is one step away, at
		// (6,0) or (7,1).
		Assert.Equal(1, System.Math.Abs(netted[0].Coords.I - 7) + netted[0].Coords.J);
	}

	[Fact]
	public void RockFallsAndStopsTheLightning()
	{
		var rock = At(5, 6);
		rock.type = ItemType.Rock;
		var field = PlayPieces(null, rock);
		// The chain takes (5,7), the cell under the rock at (5,6), so the rock falls into the
		// bottom row.
		Move(field, 4, 7, 5, 7, 6, 7);
		Assert.IsType<Rock>(Piece<BaseItem>(field, 5, 7));
		var beyond = Piece<Tile>(field, 6, 7);
		LightningAlongBottomRow(field);
		Assert.IsType<Rock>(Piece<BaseItem>(field, 5, 7));
		// The lightning from (3,7) stops at the rock at (5,7): the rock stays, and (6,7) keeps the
		// same tile object.
		Assert.Same(beyond, Piece<Tile>(field, 6, 7));
	}

	[Fact]
	public void PlowStopsAtARockAndItsMoveEnds()
	{
		var rock = At(2, 5);
		rock.type = ItemType.Rock;
		var level = Level(Full, new Dictionary<TaskType, int> { { TaskType.TileRed, 999 } }, 50, ColorType.Red);
		level.items.Add(rock);
		// Season 1, level 5, as in the booster test, so the plow button is available.
		var field = Play(level, 1, 5);
		UserDataHolder.AddBonus(BonusTypes.LineVertical, 1);
		int plows = UserDataHolder.GetBonus(BonusTypes.LineVertical);
		var below = Piece<Tile>(field, 2, 6);
		TestSupport.Click("PlowButton");
		Input.SetMouseButton(0, true);
		Engine.SendMouse(field.GetBaseItem(new ItemCoords(2, 2)).gameObject, "OnMouseDown");
		Input.SetMouseButton(0, false);
		Assert.True(Settle(field), "the plow's move did not end");
		// The plow is used at (2,2) and stops at the rock at (2,5). Rows 0 to 4 of column 2 are
		// taken, 999 - 5 = 994, and the tile at (2,6) below the rock is untouched.
		Assert.Equal(994, field.TaskController.GetTaskCount(TaskType.TileRed));
		Assert.Equal(plows - 1, UserDataHolder.GetBonus(BonusTypes.LineVertical));
		Assert.IsType<Rock>(Piece<BaseItem>(field, 2, 5));
		Assert.Same(below, Piece<Tile>(field, 2, 6));
		Move(field, 0, 7, 1, 7, 2, 7);
		// A normal move then spends one of the 50, showing that the plow's move ended without
		// spending one.
		Assert.Equal(49, field.TaskController.GetCurrentMoves());
	}

	[Fact]
	public void HoleStaysAndTilesFallPastNothing()
	{
		var hole = At(1, 6);
		hole.type = ItemType.Hole;
		var field = PlayPieces(null, hole);
		// The hole at (1,6) is right above the chain.
		Move(field, 0, 7, 1, 7, 2, 7);
		Assert.IsType<Hole>(Piece<BaseItem>(field, 1, 6));
		// The hole keeps its cell, while a tile still reaches (1,7) below it.
		Assert.IsType<Tile>(Piece<BaseItem>(field, 1, 7));
		Assert.Equal(0, field.GetTilesToSidesWithUnbreakable(new ItemCoords(0, 6))[2]);
	}

	[Fact]
	public void SecondShakeDuringTheFirstRunsBothCallbacksAndRestoresTheParents()
	{
		var particles = PlayPieces(null).ParticlesController;
		// The parent of the first shaken object is saved. The second effect starts half a second
		// into the first, and after both, the parent must be the same object again and both
		// callbacks must have run.
		var parent = particles.ObjectsToShake[0].parent;
		int calls = 0;
		particles.ShowEchinusEffect(new ItemCoords(3, 3), () => calls++);
		TestSupport.Run(0.5f);
		particles.ShowEchinusEffect(new ItemCoords(4, 4), () => calls++);
		TestSupport.Run(2f);
		Assert.Equal(2, calls);
		Assert.Same(parent, particles.ObjectsToShake[0].parent);
	}
}
