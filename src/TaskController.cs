using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data.Seasons;
using UnityEngine;

/// <summary>
/// The goals, moves and score of the level being played. The pieces report what they lost; each
/// report counts its goal down on the task panel and adds to the score. When the board is still
/// after a move, a level with all goals met is won; a level out of moves offers moves for coins,
/// then the lose windows.
/// </summary>
public class TaskController : MonoBehaviour
{
    public const int POINTS_PER_TILE = 60;
    public const int POINTS_PER_PIECE = 200;
    /// <summary>
    /// Moves bought for coins when the moves run out, and their price (UserDataHolder's
    /// TryToConsumeCoinsForTenMoves).
    /// </summary>
    public const int BOUGHT_MOVES = 10;
    public const int BOUGHT_MOVES_PRICE = 300;
    public const int FEW_MOVES_WARNING = 5;

    public TextMesh StepsText;
    public ProgressBarController ProgressBar;
    public TaskStarEmmiter StarEmmiter;

    private TaskPanelController _taskPanel;
    private FieldGUIController _guiController;
    private FieldWindowsHelper _windowsHelper;

    private SeasonLevel _level;
    private FieldController _field;
    private readonly Dictionary<TaskType, int> _tasks = new Dictionary<TaskType, int>();
    private int _moves;
    private int _points;
    private int _movesPurchaseCount;
    private bool _isEnded;
    private bool _isWon;

    public int UsedSteps { get; private set; }

    public void Init(SeasonLevel level, FieldController field)
    {
        _level = level;
        _field = field;
        _taskPanel = FindObjectOfType<TaskPanelController>();
        _guiController = FindObjectOfType<FieldGUIController>();
        _windowsHelper = FindObjectOfType<FieldWindowsHelper>();
        _tasks.Clear();
        foreach (var pair in level.tasks)
        {
            if (pair.Value > 0)
            {
                _tasks[pair.Key] = pair.Value;
            }
        }
        _moves = level.terms.moves + UserDataHolder.ConsumeEverydayGiftMoves();
        UsedSteps = 0;
        _points = 0;

        _taskPanel.Init(new Dictionary<TaskType, int>(_tasks));
        ProgressBar.Init(level.terms);
        ProgressBar.RefreshProgressBar(_points);
        RefreshSteps();
    }

    public LevelTerms GetCurrentTerms()
    {
        return _level.terms;
    }

    /// <summary>
    /// Moves left.
    /// </summary>
    public int GetCurrentMoves()
    {
        return _moves;
    }

    public int GetPoints()
    {
        return _points;
    }

    public int GetTaskCount(TaskType type)
    {
        int value;
        return _tasks.TryGetValue(type, out value) ? value : 0;
    }

    public Dictionary<TaskType, int> GetTasks()
    {
        return _tasks;
    }

    public int GetMaxBeesOnField()
    {
        return _level.maxBees;
    }

    public int GetMaxSnailsOnField()
    {
        return _level.maxSnails;
    }

    public bool IsEnded()
    {
        return _isEnded;
    }

    public bool IsWon()
    {
        return _isWon;
    }

    /// <summary>
    /// A chain was spent: one move used; five moves left warns.
    /// </summary>
    public void ReportStepUsed()
    {
        UsedSteps++;
        _moves--;
        RefreshSteps();
        if (_moves == FEW_MOVES_WARNING && _guiController != null)
        {
            _guiController.PlayFiveMovesLeftAnimation();
        }
    }

    /// <summary>
    /// A snail ate one of the moves left.
    /// </summary>
    public void ReportMoveEaten()
    {
        _moves = System.Math.Max(0, _moves - 1);
        RefreshSteps();
        if (_moves == FEW_MOVES_WARNING && _guiController != null)
        {
            _guiController.PlayFiveMovesLeftAnimation();
        }
    }

    private void RefreshSteps()
    {
        StepsText.text = _moves.ToString();
    }

    #region reports

    /// <summary>
    /// A tile was collected; its colour's goal counts down. A hit by a booster counts the same.
    /// </summary>
    public void ReportTileDamaged(Tile tile, bool byBooster)
    {
        var color = Tile.TileTypeToColor(tile.Type);
        if (color.HasValue)
        {
            CountDown(ColorTask(color.Value), tile);
        }
        AddPoints(POINTS_PER_TILE);
    }

    public void ReportSnailDestroyed(Tile tile)
    {
        CountDown(TaskType.Snail, tile);
        AddPoints(POINTS_PER_PIECE);
    }

    /// <summary>
    /// A rabbit counts for all rabbits when the level asks for those, else for its colour.
    /// </summary>
    public void ReportRabbitDestroyed(Tile tile)
    {
        if (_level.tasks.ContainsKey(TaskType.RabbitAll))
        {
            CountDown(TaskType.RabbitAll, tile);
        }
        else
        {
            var color = Tile.TileTypeToColor(tile.Type);
            if (color.HasValue)
            {
                CountDown(RabbitTask(color.Value), tile);
            }
        }
        AddPoints(POINTS_PER_PIECE);
    }

    public void ReportBackItemDestroyed(BackItem item)
    {
        CountDown(TaskType.BackItem, item);
        AddPoints(POINTS_PER_PIECE);
    }

    /// <summary>
    /// A level 2 bee dropped to level 1: points only, the bee is still there.
    /// </summary>
    public void ReportBee2Damaged(Bee bee)
    {
        AddPoints(POINTS_PER_PIECE);
    }

    public void ReportBeeDamaged(Bee bee)
    {
        CountDown(TaskType.Bee, bee);
        AddPoints(POINTS_PER_PIECE);
    }

    public void ReportLocustDamaged(Locust locust, int level)
    {
        CountDown(TaskType.Locust, locust);
        AddPoints(POINTS_PER_PIECE * level);
    }

    public void ReportMoleDestroyed(Mole mole)
    {
        CountDown(TaskType.Mole, mole);
        AddPoints(POINTS_PER_PIECE);
    }

    public void ReportCropDestroyed(Crop crop)
    {
        CountDown(TaskType.Crop, crop);
        AddPoints(POINTS_PER_PIECE);
    }

    public void ReportCrowDestroyed(Crow crow)
    {
        CountDown(TaskType.Crow, crow);
        AddPoints(POINTS_PER_PIECE);
    }

    public void ReportCabbageButterflyDestroyed(CabbageButterfly butterfly)
    {
        CountDown(TaskType.CabbageButterfly, butterfly);
        AddPoints(POINTS_PER_PIECE);
    }

    public void ReportAcornDestroyed(Acorn acorn)
    {
        CountDown(TaskType.Acorn, acorn);
        AddPoints(POINTS_PER_PIECE);
    }

    public void ReportAcorn2Destroyed(Acorn2 acorn)
    {
        CountDown(TaskType.Acorn2, acorn);
        AddPoints(POINTS_PER_PIECE);
    }

    public void ReportBottomItemDestroyed(BottomItem item)
    {
        switch (item.Type)
        {
            case ItemType.BottomItem: CountDown(TaskType.Boot, item); break;
            case ItemType.Manure: CountDown(TaskType.Manure, item); break;
            case ItemType.Glove: CountDown(TaskType.Glove, item); break;
            case ItemType.Hose: CountDown(TaskType.Hose, item); break;
            case ItemType.Bailer: CountDown(TaskType.Bailer, item); break;
        }
        AddPoints(POINTS_PER_PIECE);
    }

    public static TaskType ColorTask(ColorType color)
    {
        switch (color)
        {
            case ColorType.Red: return TaskType.TileRed;
            case ColorType.Green: return TaskType.TileGreen;
            case ColorType.Blue: return TaskType.TileBlue;
            case ColorType.Yellow: return TaskType.TileYellow;
            case ColorType.Purple: return TaskType.TilePurple;
            case ColorType.Orange: return TaskType.TileOrange;
            default: return TaskType.TileWhite;
        }
    }

    public static TaskType RabbitTask(ColorType color)
    {
        switch (color)
        {
            case ColorType.Red: return TaskType.RabbitRed;
            case ColorType.Green: return TaskType.RabbitGreen;
            case ColorType.Blue: return TaskType.RabbitBlue;
            case ColorType.Yellow: return TaskType.RabbitYellow;
            case ColorType.Purple: return TaskType.RabbitPurple;
            case ColorType.Orange: return TaskType.RabbitOrange;
            default: return TaskType.RabbitWhite;
        }
    }

    /// <summary>
    /// One less to collect: the panel shows it and a star flies from the piece to the goal.
    /// </summary>
    private void CountDown(TaskType type, BaseItem from)
    {
        int value;
        if (_isEnded || !_tasks.TryGetValue(type, out value) || value <= 0)
        {
            return;
        }
        value--;
        _tasks[type] = value;
        _taskPanel.RefreshText(type, value);
        if (StarEmmiter != null && from != null)
        {
            StarEmmiter.Emmit(from.transform.position, _taskPanel.GetTargetPos(type));
        }
    }

    private void AddPoints(int points)
    {
        if (_isEnded)
        {
            return;
        }
        _points += points;
        ProgressBar.RefreshProgressBar(_points);
    }

    #endregion

    #region end of the level

    public bool IsAllTasksDone()
    {
        return _tasks.Values.All(v => v <= 0);
    }

    /// <summary>
    /// Stars against the terms: one for a win, two above silver, three above gold.
    /// </summary>
    public int GetStars()
    {
        int stars = 1;
        if (_points > _level.terms.silver)
        {
            stars = 2;
        }
        if (_points > _level.terms.gold)
        {
            stars = 3;
        }
        return stars;
    }

    /// <summary>
    /// The board is still after a move or a booster: the level is won, or lost for moves, or goes
    /// on.
    /// </summary>
    public void OnTurnFinished()
    {
        if (_isEnded)
        {
            return;
        }
        if (IsAllTasksDone())
        {
            _isEnded = true;
            _isWon = true;
            _field.OnLevelEnded();
            StartCoroutine(WinAfterStars());
        }
        else if (_moves <= 0)
        {
            _isEnded = true;
            _field.OnLevelEnded();
            _windowsHelper.ShowEndMovesWindow(BOUGHT_MOVES_PRICE, BOUGHT_MOVES, _movesPurchaseCount, OnEndMovesWindowClosed);
        }
    }

    /// <summary>
    /// An explosive went off: the level is lost.
    /// </summary>
    public void LooseByExplosion()
    {
        if (_isEnded)
        {
            return;
        }
        _isEnded = true;
        _field.OnLevelEnded();
        _windowsHelper.ShowLooseWindows(true);
    }

    private IEnumerator WinAfterStars()
    {
        while (StarEmmiter != null && StarEmmiter.GetStarsInFlight() > 0)
        {
            yield return null;
        }
        var app = AppController.GetInstance();
        var data = new LevelEndData
        {
            IsWin = true,
            Season = app.currentSeason,
            LevelNumber = app.currentLevel,
            Stars = GetStars(),
            Points = _points
        };
        EndBattleResult result = UserDataHolder.EndBattle(data);
        _windowsHelper.ShowVictoryWindows(result);
    }

    /// <summary>
    /// Moves given to a level that ran out of them, bought or for a watched ad: it goes on.
    /// </summary>
    public void AddMoves(int count)
    {
        _moves += count;
        RefreshSteps();
        _isEnded = false;
        _field.OnLevelContinued();
    }

    /// <summary>
    /// Bought moves let the level go on; giving up loses it.
    /// </summary>
    private void OnEndMovesWindowClosed(EndMovesWindowResut result)
    {
        if (result == EndMovesWindowResut.Continue)
        {
            _movesPurchaseCount++;
            AddMoves(BOUGHT_MOVES);
        }
        else
        {
            _windowsHelper.ShowLooseWindows(true);
        }
    }

    #endregion
}
