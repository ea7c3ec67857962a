using System;
using System.Collections.Generic;
using System.Linq;
using Data.Seasons;
using UnityEngine;

/// <summary>
/// The board of one "game" scene. It builds the level's pieces on the 8 by 8 grid, takes the
/// player's chain (mouse down on a tile, entering neighbouring tiles of one colour, mouse up),
/// spends a chain of three or more as one move through a TilesDestroyer, lets the items fall
/// through an ItemsMoveController and fills the gaps with new tiles from the level's colour
/// chances. Then the pieces take their turn (FieldController.Pieces.cs) and the TaskController
/// judges the level. Input stays locked from the release of a chain until the board is still.
/// </summary>
public partial class FieldController : MonoBehaviour
{
    public const int SIZE = ItemCoords.FIELD_SIZE;
    public const int MIN_CHAIN = 3;

    public TaskController TaskController;
    public FieldParticlesController ParticlesController;
    public FieldTutorialsContoller TutorialsController;
    public BonusesController BonusesController;
    public Transform MainFieldParent;

    /// <summary>
    /// Plain tiles destroyed in the current move; hives and lairs count their spawns with it.
    /// </summary>
    public int TilesDestroyedInTurn;

    /// <summary>
    /// The board's sounds, one a SoundType; they play through the AudioSource beside.
    /// </summary>
    public SoundData[] Sounds;

    public ItemCoords wasTargetOfHoop;
    public ItemCoords wasTargerOfDolphin;

    private SeasonLevel _level;
    private WeightedRandom<ColorType> _colors;

    private readonly BaseItem[,] _mainField = new BaseItem[SIZE, SIZE];
    private readonly BaseItem[,] _backField = new BaseItem[SIZE, SIZE];
    private readonly bool[,] _isCell = new bool[SIZE, SIZE];
    private readonly List<Tile> _tilesPool = new List<Tile>();
    private Transform _poolParent;

    private readonly List<Tile> _chain = new List<Tile>();
    private List<ItemCoords> _hintItems = new List<ItemCoords>();

    private bool _inputLocked;
    private bool _selectionMode;
    private BonusTypes _selectedBonus;
    private bool _hoopUsage;
    private bool _dolphinUsage;
    private bool _isLevelEnded;

    /// <summary>
    /// Builds the level's board. The scene hands over its level screen components first.
    /// </summary>
    public void Init(SeasonLevel level, int season, int levelNumber)
    {
        _level = level;
        _colors = new WeightedRandom<ColorType>(level.colors);
        Cabbage.maxOrderNumber = 0;

        if (MainFieldParent == null)
        {
            MainFieldParent = new GameObject("MainField").transform;
            MainFieldParent.parent = transform;
        }
        SoundManager.Init(GetComponent<AudioSource>());
        foreach (var sound in Sounds)
        {
            SoundManager.LoadSound(sound);
        }

        _poolParent = new GameObject("TilesPool").transform;
        _poolParent.parent = transform;

        BuildField();
        InitPieces();

        TaskController.Init(level, this);
        if (TutorialsController != null)
        {
            TutorialsController.Init(1f, season, levelNumber);
        }
    }

    private void OnDestroy()
    {
        SoundManager.Clear();
    }

    #region building

    private void BuildField()
    {
        for (int j = 0; j < SIZE; j++)
        {
            string row = j < _level.field.Length ? _level.field[j] : "";
            for (int i = 0; i < SIZE; i++)
            {
                char c = i < row.Length ? row[i] : '#';
                _isCell[i, j] = c != '#' && c != ' ';
            }
        }

        var items = _level.items ?? new List<CellValue>();
        // Pieces under the tiles come first, so that a press on a cell reaches the piece on top.
        foreach (var value in items.Where(v => v.back != ItemType.Empty))
        {
            CreateBackItem(value);
        }

        for (int j = 0; j < SIZE; j++)
        {
            for (int i = 0; i < SIZE; i++)
            {
                if (!_isCell[i, j] || _mainField[i, j] != null)
                {
                    continue;
                }
                var coords = new ItemCoords(i, j);
                var value = items.FirstOrDefault(v => v.i == i && v.j == j && v.type != ItemType.Empty);
                if (value != null)
                {
                    CreateMainItem(value);
                }
                else
                {
                    char c = _level.field[j][i];
                    CreateTile(coords, TileTypeFromChar(c) ?? NextTileType());
                }
            }
        }

        // Layers over the pieces, and the bees and locusts sitting on them, come last.
        foreach (var value in items)
        {
            ApplyLayers(value);
        }
    }

    private static ItemType? TileTypeFromChar(char c)
    {
        switch (c)
        {
            case 'r': return ItemType.TileRed;
            case 'g': return ItemType.TileGreen;
            case 'b': return ItemType.TileBlue;
            case 'y': return ItemType.TileYellow;
            case 'p': return ItemType.TilePurple;
            case 'o': return ItemType.TileOrange;
            case 'w': return ItemType.TileWhite;
            default: return null;
        }
    }

    /// <summary>
    /// The colour of a new tile, from the level's chances.
    /// </summary>
    private ItemType NextTileType()
    {
        return Tile.ColorToTileType(_colors.GetRandom());
    }

    /// <summary>
    /// A tile from the pool of destroyed ones, or a new one.
    /// </summary>
    private Tile CreateTile(ItemCoords coords, ItemType type)
    {
        Tile tile;
        if (_tilesPool.Count > 0)
        {
            tile = _tilesPool[_tilesPool.Count - 1];
            _tilesPool.RemoveAt(_tilesPool.Count - 1);
            tile.Activate();
            tile.MainSprite.GetComponent<Renderer>().enabled = true;
            tile.Init(coords, MainFieldParent, type, this);
        }
        else
        {
            tile = FieldPrefabs.CreateTile(coords, MainFieldParent, type, this);
        }
        _mainField[coords.I, coords.J] = tile;
        return tile;
    }

    #endregion

    #region cell queries

    public BaseItem GetBaseItem(ItemCoords coords)
    {
        return coords.IsValid() ? _mainField[coords.I, coords.J] : null;
    }

    public BaseItem GetBackItem(ItemCoords coords)
    {
        return coords.IsValid() ? _backField[coords.I, coords.J] : null;
    }

    /// <summary>
    /// Pieces of this type on the main field.
    /// </summary>
    public int GetTileCount(ItemType type)
    {
        int count = 0;
        foreach (var item in _mainField)
        {
            if (item != null && item.Type == type)
            {
                count++;
            }
        }
        return count;
    }

    public IEnumerable<BaseItem> GetMainItems()
    {
        for (int j = 0; j < SIZE; j++)
        {
            for (int i = 0; i < SIZE; i++)
            {
                if (_mainField[i, j] != null)
                {
                    yield return _mainField[i, j];
                }
            }
        }
    }

    /// <summary>
    /// How many cells a super tile's lightning covers to each side: 0 left, 1 down, 2 right, 3 up.
    /// It runs to the edge of the board or up to an unbreakable piece (a rock, a hole, no cell).
    /// </summary>
    public int[] GetTilesToSidesWithUnbreakable(ItemCoords coords)
    {
        var directions = new[] { new ItemCoords(-1, 0), new ItemCoords(0, 1), new ItemCoords(1, 0), new ItemCoords(0, -1) };
        var result = new int[4];
        for (int d = 0; d < 4; d++)
        {
            var c = coords + directions[d];
            while (c.IsValid() && !IsUnbreakable(c))
            {
                result[d]++;
                c = c + directions[d];
            }
        }
        return result;
    }

    private bool IsUnbreakable(ItemCoords coords)
    {
        var item = _mainField[coords.I, coords.J];
        return !_isCell[coords.I, coords.J] || item is Rock || item is Hole;
    }

    private List<ItemCoords> GetLightningCells(ItemCoords center, FigureType figure)
    {
        var result = new List<ItemCoords>();
        var counts = GetTilesToSidesWithUnbreakable(center);
        var directions = new[] { new ItemCoords(-1, 0), new ItemCoords(0, 1), new ItemCoords(1, 0), new ItemCoords(0, -1) };
        for (int d = 0; d < 4; d++)
        {
            bool horizontal = d == 0 || d == 2;
            if (figure == FigureType.LongHorizontal && !horizontal || figure == FigureType.LongVertical && horizontal)
            {
                continue;
            }
            var c = center;
            for (int k = 0; k < counts[d]; k++)
            {
                c = c + directions[d];
                result.Add(c);
            }
        }
        return result;
    }

    #endregion

    #region input

    public bool GetInputLockedState()
    {
        return _inputLocked || _isLevelEnded;
    }

    public bool GetSelectionModeState()
    {
        return _selectionMode;
    }

    public bool GetHoopUsage()
    {
        return _hoopUsage;
    }

    public bool GetDolphinUsage()
    {
        return _dolphinUsage;
    }

    /// <summary>
    /// Mouse down on a selectable item: in booster mode the booster strikes it; otherwise a chain
    /// starts on it when it is a tile (a hinted one while a tutorial forces its hint).
    /// </summary>
    public bool OnItemSelect(SelectableItem item)
    {
        if (_selectionMode)
        {
            return UseSelectedBonus(item);
        }
        if (GetInputLockedState())
        {
            return false;
        }

        ClearChain();
        var tile = item as Tile;
        if (tile == null || !IsHintAllowed(tile.Coords))
        {
            return false;
        }
        AddToChain(tile);
        return true;
    }

    /// <summary>
    /// A non-selectable piece (a cabbage) chosen as a booster's target.
    /// </summary>
    public void OnAnotherItemSelect(BaseItem item)
    {
        if (_selectionMode)
        {
            UseSelectedBonus(item);
        }
    }

    /// <summary>
    /// The held mouse enters an item: a neighbouring tile of the chain's colour extends the chain;
    /// entering the tile before the last one takes the last one back.
    /// </summary>
    public void OnSelectableItemMouseEnter(SelectableItem item)
    {
        if (_chain.Count == 0 || GetInputLockedState() || _selectionMode)
        {
            return;
        }
        var tile = item as Tile;
        if (tile == null)
        {
            return;
        }

        if (_chain.Count > 1 && _chain[_chain.Count - 2] == tile)
        {
            var last = _chain[_chain.Count - 1];
            _chain.RemoveAt(_chain.Count - 1);
            last.EnableSelectionIndicator(false);
            return;
        }

        if (CanExtendChain(tile))
        {
            AddToChain(tile);
        }
    }

    /// <summary>
    /// A tile joins the chain when it is free, not in the chain yet, next to the last tile (up,
    /// down, left or right) and of the chain's colour; a super long tile goes with any colour.
    /// </summary>
    public bool CanExtendChain(Tile tile)
    {
        if (_chain.Count == 0 || _chain.Contains(tile) || !tile.IsCanSelect() || !IsHintAllowed(tile.Coords))
        {
            return false;
        }
        var last = _chain[_chain.Count - 1];
        if (Math.Abs(last.Coords.I - tile.Coords.I) + Math.Abs(last.Coords.J - tile.Coords.J) != 1)
        {
            return false;
        }
        var chainType = GetChainType();
        return tile.Type == ItemType.SuperLongTile || chainType == ItemType.SuperLongTile || tile.Type == chainType;
    }

    /// <summary>
    /// The colour of the chain: that of its first tile which is not a super long tile.
    /// </summary>
    private ItemType GetChainType()
    {
        foreach (var t in _chain)
        {
            if (t.Type != ItemType.SuperLongTile)
            {
                return t.Type;
            }
        }
        return ItemType.SuperLongTile;
    }

    private void AddToChain(Tile tile)
    {
        _chain.Add(tile);
        tile.EnableSelectionIndicator(true);
        SoundManager.PlayComboSound();
    }

    private void ClearChain()
    {
        foreach (var t in _chain)
        {
            if (t != null)
            {
                t.EnableSelectionIndicator(false);
            }
        }
        _chain.Clear();
    }

    private void Update()
    {
        if (Input.GetMouseButtonUp(0))
        {
            OnMouseReleased();
        }
    }

    /// <summary>
    /// Mouse up: a chain of three or more is spent as one move; a shorter one is dropped.
    /// </summary>
    private void OnMouseReleased()
    {
        if (_chain.Count == 0)
        {
            return;
        }
        if (_chain.Count < MIN_CHAIN || GetInputLockedState() || !IsHintComplete())
        {
            ClearChain();
            return;
        }
        var chain = new List<Tile>(_chain);
        ClearChain();
        SpendChain(chain);
    }

    /// <summary>
    /// Tutorial hint: the tiles the current step asks for jump, and only they can be chained.
    /// </summary>
    public void ForceHintItems(List<ItemCoords> coords)
    {
        foreach (var c in _hintItems)
        {
            var tile = GetBaseItem(c) as SelectableItem;
            if (tile != null)
            {
                tile.StopJumpAnim();
            }
        }
        _hintItems = coords != null ? new List<ItemCoords>(coords) : new List<ItemCoords>();
        foreach (var c in _hintItems)
        {
            var tile = GetBaseItem(c) as SelectableItem;
            if (tile != null)
            {
                tile.StartJumpAnim();
            }
        }
    }

    private bool IsHintAllowed(ItemCoords coords)
    {
        return _hintItems.Count == 0 || _hintItems.Any(c => c.I == coords.I && c.J == coords.J);
    }

    private bool IsHintComplete()
    {
        return _hintItems.Count == 0 || _hintItems.All(c => _chain.Any(t => t.Coords.I == c.I && t.Coords.J == c.J));
    }

    #endregion

    #region the move

    /// <summary>
    /// The figure a chain leaves on its last tile: four in a row or a column give a line tile,
    /// four or more with a turn a cross, five or more in one line a super long tile.
    /// </summary>
    public static FigureType GetFigure(List<Tile> chain)
    {
        if (chain.Count < 4)
        {
            return FigureType.Simple;
        }
        bool sameRow = chain.All(t => t.Coords.J == chain[0].Coords.J);
        bool sameColumn = chain.All(t => t.Coords.I == chain[0].Coords.I);
        if (sameRow || sameColumn)
        {
            if (chain.Count >= 5)
            {
                return FigureType.SuperLong;
            }
            return sameRow ? FigureType.LongHorizontal : FigureType.LongVertical;
        }
        return FigureType.Cross;
    }

    private void SpendChain(List<Tile> chain)
    {
        _inputLocked = true;
        TilesDestroyedInTurn = 0;
        OnTurnStarted();
        TaskController.ReportStepUsed();
        if (TutorialsController != null)
        {
            TutorialsController.ReportSwapEnded();
        }

        var figure = GetFigure(chain);
        Tile center = figure != FigureType.Simple ? chain[chain.Count - 1] : null;
        var chainType = chain.Select(t => t.Type).FirstOrDefault(t => t != ItemType.SuperLongTile);
        bool withSuperLong = chain.Any(t => t.Type == ItemType.SuperLongTile);

        // The tutorial's hint is done with: its next step gives the next one.
        ForceHintItems(null);

        var destroyer = new TilesDestroyer(this, OnMoveDamageFinished);
        var hit = new HashSet<BaseItem>();
        _hitsOfDestroyer[destroyer] = hit;
        _currentDestroyer = destroyer;
        foreach (var tile in chain)
        {
            if (tile == center)
            {
                // The mark goes on before the hit, so the centre counts as collected, stays on
                // the board and does not blast.
                center.ChangeSuperType(figure);
                hit.Add(center);
                destroyer.DamageAsCenter(center);
            }
            else
            {
                HitCell(tile.Coords, destroyer, hit);
            }
        }

        // A super long tile in the chain takes every tile of the chain's colour with it.
        if (withSuperLong && chainType != ItemType.SuperLongTile && chainType != ItemType.Empty)
        {
            foreach (var item in GetMainItems().ToList())
            {
                if (item is Tile && item.Type == chainType)
                {
                    HitCell(item.Coords, destroyer, hit);
                }
            }
        }

        // The pieces around the chain take their near damage once; a blast still strikes them.
        var nearHit = new HashSet<BaseItem>(hit);
        foreach (var tile in chain)
        {
            foreach (var c in FieldTools.GetValidLittleCross(tile.Coords))
            {
                var near = _mainField[c.I, c.J];
                if (near != null && nearHit.Add(near))
                {
                    OnPieceNearChain(near);
                    destroyer.DamageAsNearItem(near);
                }
            }
        }
        destroyer.Start();
    }

    /// <summary>
    /// A direct hit on a cell: its piece, and the piece under it when nothing covers that one.
    /// </summary>
    private void HitCell(ItemCoords coords, TilesDestroyer destroyer, HashSet<BaseItem> hit)
    {
        var main = _mainField[coords.I, coords.J];
        var back = _backField[coords.I, coords.J];
        if (back != null && !hit.Contains(back) && IsBackDamagedByHit(main, back))
        {
            hit.Add(back);
            destroyer.Damage(back);
        }
        if (main != null && !hit.Contains(main))
        {
            hit.Add(main);
            destroyer.Damage(main);
        }
    }

    private readonly Dictionary<TilesDestroyer, HashSet<BaseItem>> _hitsOfDestroyer = new Dictionary<TilesDestroyer, HashSet<BaseItem>>();

    /// <summary>
    /// A piece reported destroyed: a super tile's lightning now strikes its lines.
    /// </summary>
    public void OnItemDestroyed(BaseItem item, TilesDestroyer destroyer)
    {
        var tile = item as Tile;
        if (tile == null)
        {
            return;
        }
        var figure = tile.GetSuperType();
        if (figure == FigureType.Cross || figure == FigureType.LongHorizontal || figure == FigureType.LongVertical)
        {
            HashSet<BaseItem> hit;
            if (!_hitsOfDestroyer.TryGetValue(destroyer, out hit))
            {
                hit = new HashSet<BaseItem>();
                _hitsOfDestroyer[destroyer] = hit;
            }
            hit.Add(tile);
            foreach (var c in GetLightningCells(tile.Coords, figure))
            {
                var main = _mainField[c.I, c.J];
                if (main != null && destroyer.Destroyed.Contains(main))
                {
                    continue;
                }
                HitCell(c, destroyer, hit);
            }
        }
    }

    /// <summary>
    /// A piece that removed itself frees its cell.
    /// </summary>
    public void ClearMainField(ItemCoords coords)
    {
        if (coords.IsValid())
        {
            _mainField[coords.I, coords.J] = null;
        }
    }

    private void OnMoveDamageFinished(TilesDestroyer destroyer)
    {
        _hitsOfDestroyer.Remove(destroyer);
        RemoveDestroyed(destroyer);
        DropItems(OnMoveFallFinished);
    }

    /// <summary>
    /// Takes the destroyed pieces off the board: tiles go back to the pool, the others that stay
    /// after their hit (a cannon) are destroyed here.
    /// </summary>
    private void RemoveDestroyed(TilesDestroyer destroyer)
    {
        // A piece may already have destroyed its object after its report (a crop, a boot): its
        // cell is freed all the same.
        foreach (var item in destroyer.Destroyed)
        {
            if (ReferenceEquals(item, null))
            {
                continue;
            }
            var c = item.Coords;
            if (!c.IsValid())
            {
                continue;
            }
            if (ReferenceEquals(_mainField[c.I, c.J], item))
            {
                _mainField[c.I, c.J] = null;
                if (item is Tile)
                {
                    var tile = (Tile)item;
                    tile.StopJumpAnim();
                    tile.EnableSelectionIndicator(false);
                    tile.Deactivate(_poolParent);
                    _tilesPool.Add(tile);
                }
                else
                {
                    OnPieceRemoved(item);
                    if (item is Cannon && item != null)
                    {
                        Destroy(item.gameObject);
                    }
                }
            }
            else if (ReferenceEquals(_backField[c.I, c.J], item))
            {
                OnPieceRemoved(item);
                RemoveBackItem(item);
            }
        }
    }

    private void RemoveBackItem(BaseItem item)
    {
        for (int j = 0; j < SIZE; j++)
        {
            for (int i = 0; i < SIZE; i++)
            {
                if (_backField[i, j] == item)
                {
                    _backField[i, j] = null;
                }
            }
        }
    }

    #endregion

    #region the fall

    /// <summary>
    /// Items fall down their column into the empty cells, down to the bottom or to a piece that
    /// stays in place; then new tiles come in from above each column part and fill what is left.
    /// </summary>
    private void DropItems(Action onFinished)
    {
        var mover = new ItemsMoveController(() => CollectBottomItems(onFinished));
        for (int i = 0; i < SIZE; i++)
        {
            int j = SIZE - 1;
            while (j >= 0)
            {
                // One part of the column: cells from j up to the first fixed piece.
                int bottom = j;
                int top = j;
                while (top >= 0 && !IsFixed(new ItemCoords(i, top)))
                {
                    top--;
                }
                FillColumnPart(i, top + 1, bottom, mover);
                j = top - 1;
            }
        }
        mover.Start();
    }

    /// <summary>
    /// Bottom items that stand free on the lowest cell of their column are collected, as a hit
    /// collects them, and the column falls again.
    /// </summary>
    private void CollectBottomItems(Action onFinished)
    {
        var collected = GetMainItems().OfType<BottomItem>().Where(b => !b.UnderBlockade()
            && !Enumerable.Range(b.Coords.J + 1, SIZE - 1 - b.Coords.J).Any(j => _isCell[b.Coords.I, j])).ToList();
        if (collected.Count == 0)
        {
            onFinished();
            return;
        }
        var destroyer = new TilesDestroyer(this, d =>
        {
            RemoveDestroyed(d);
            DropItems(onFinished);
        });
        foreach (var item in collected)
        {
            destroyer.Damage(item);
        }
        destroyer.Start();
    }

    /// <summary>
    /// A cell that blocks the fall: no cell of the board passes items through, a fixed piece stops
    /// them.
    /// </summary>
    private bool IsFixed(ItemCoords c)
    {
        if (!_isCell[c.I, c.J])
        {
            return false;
        }
        var item = _mainField[c.I, c.J];
        return item != null && !CanFall(item);
    }

    /// <summary>
    /// Falls are for tiles and stones that nothing holds, and for rocks.
    /// </summary>
    public static bool CanFall(BaseItem item)
    {
        if (item is Tile)
        {
            var tile = (Tile)item;
            return !(tile.IsUpperLocked() || tile.IsInUpperBlock() || tile.IsOnSpread() || tile.IsOnNet()
                || tile.IsOnRoot() || tile.IsOnCocoon() || tile.IsOnLocust() || tile.IsOnBee());
        }
        if (item is Acorn)
        {
            return !((Acorn)item).UnderBlockade();
        }
        if (item is Acorn2)
        {
            return !((Acorn2)item).UnderBlockade();
        }
        if (item is BottomItem)
        {
            return !((BottomItem)item).UnderBlockade();
        }
        return item is Rock;
    }

    private void FillColumnPart(int i, int top, int bottom, ItemsMoveController mover)
    {
        if (top > bottom)
        {
            return;
        }
        var cells = new List<int>();
        for (int j = bottom; j >= top; j--)
        {
            if (_isCell[i, j])
            {
                cells.Add(j);
            }
        }
        var items = new List<BaseItem>();
        foreach (int j in cells)
        {
            if (_mainField[i, j] != null)
            {
                items.Add(_mainField[i, j]);
                _mainField[i, j] = null;
            }
        }

        int k = 0;
        for (; k < items.Count; k++)
        {
            var item = items[k];
            var target = new ItemCoords(i, cells[k]);
            _mainField[i, target.J] = item;
            if (item.Coords.J != target.J)
            {
                item.Coords = target;
                mover.Move((MovingItem)item, target);
            }
        }
        int newCount = 0;
        for (; k < cells.Count; k++)
        {
            var target = new ItemCoords(i, cells[k]);
            newCount++;
            var tile = CreateTile(target, NextTileType());
            // New tiles start above the part's top cell, one cell apart, and fall in.
            tile.InitAtPosition(target, BaseItem.GetLocalPosition(new ItemCoords(i, top - newCount)), MainFieldParent, tile.Type, this);
            mover.Move(tile, target);
        }
    }

    private void OnMoveFallFinished()
    {
        PiecesTurn(OnTurnFinished);
    }

    /// <summary>
    /// The board is still: the level is judged, and the player may go on.
    /// </summary>
    private void OnTurnFinished()
    {
        // No chain is left on the board while the level goes on: the tiles are mixed as the
        // tornado mixes them (a few times at most, when covers leave too few free tiles).
        if (!TaskController.IsEnded() && !TaskController.IsAllTasksDone() && TaskController.GetCurrentMoves() > 0
            && !HasAnyChain() && _deadBoardMixes++ < 10)
        {
            MixTiles(OnTurnFinished);
            return;
        }
        _deadBoardMixes = 0;
        _inputLocked = false;
        if (TutorialsController != null)
        {
            TutorialsController.ReportStepFinished();
        }
        TaskController.OnTurnFinished();
    }

    private int _deadBoardMixes;

    /// <summary>
    /// Some free tile has two free neighbours that make a chain of three with it.
    /// </summary>
    private bool HasAnyChain()
    {
        var tiles = GetMainItems().OfType<Tile>().Where(t => CanFall(t)).ToList();
        foreach (var middle in tiles)
        {
            var near = tiles.Where(t => Distance(t.Coords, middle.Coords) == 1).ToList();
            foreach (var a in near)
            {
                foreach (var b in near)
                {
                    if (a != b && new[] { a, middle, b }.Select(t => t.Type).Where(type => type != ItemType.SuperLongTile).Distinct().Count() <= 1)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The level is over: the board takes no more input.
    /// </summary>
    public void OnLevelEnded()
    {
        _isLevelEnded = true;
        ClearChain();
    }

    /// <summary>
    /// Bought moves: the board takes input again.
    /// </summary>
    public void OnLevelContinued()
    {
        _isLevelEnded = false;
    }

    #endregion

    #region boosters

    /// <summary>
    /// A booster button was chosen: the pitchfork and the plow wait for a target, the tornado
    /// mixes the tiles at once.
    /// </summary>
    public bool SelectBonus(BonusTypes type)
    {
        if (GetInputLockedState())
        {
            return false;
        }
        ClearChain();
        if (type == BonusTypes.Mixer)
        {
            _inputLocked = true;
            if (TutorialsController != null)
            {
                TutorialsController.OnBonuseUseStarted();
            }
            MixTiles(() =>
            {
                _inputLocked = false;
                OnBonusUseEnded(type);
            });
            return true;
        }
        _selectionMode = true;
        _selectedBonus = type;
        return true;
    }

    private bool UseSelectedBonus(BaseItem target)
    {
        if (_inputLocked || !_selectionMode)
        {
            return false;
        }
        _selectionMode = false;
        _inputLocked = true;
        TilesDestroyedInTurn = 0;
        ForceHintItems(null);
        if (TutorialsController != null)
        {
            TutorialsController.OnBonuseUseStarted();
        }

        var type = _selectedBonus;
        var destroyer = new TilesDestroyer(this, d =>
        {
            _hitsOfDestroyer.Remove(d);
            RemoveDestroyed(d);
            DropItems(() =>
            {
                _hoopUsage = false;
                _dolphinUsage = false;
                AfterBonusFall(() =>
                {
                    _inputLocked = false;
                    OnBonusUseEnded(type);
                    TaskController.OnTurnFinished();
                });
            });
        });
        var hit = new HashSet<BaseItem>();
        _hitsOfDestroyer[destroyer] = hit;
        _currentDestroyer = destroyer;
        if (type == BonusTypes.SingleTile)
        {
            _hoopUsage = true;
            wasTargetOfHoop = target.Coords;
            HitCell(target.Coords, destroyer, hit);
        }
        else
        {
            _dolphinUsage = true;
            wasTargerOfDolphin = target.Coords;
            // The plow strikes its column as a lightning does: a rock stops it.
            HitCell(target.Coords, destroyer, hit);
            foreach (var c in GetLightningCells(target.Coords, FigureType.LongVertical))
            {
                HitCell(c, destroyer, hit);
            }
        }
        destroyer.Start();
        return true;
    }

    private void OnBonusUseEnded(BonusTypes type)
    {
        BonusesController.OnBonusUsed(type);
        if (TutorialsController != null)
        {
            TutorialsController.OnBonusUseEnded();
        }
    }

    /// <summary>
    /// The tornado: the free tiles swap places at random.
    /// </summary>
    private void MixTiles(Action onFinished)
    {
        var tiles = GetMainItems().OfType<Tile>().Where(t => CanFall(t) && !t.IsTileSnail() && !t.IsTileRabbit()).ToList();
        var cells = tiles.Select(t => t.Coords).ToList();
        for (int k = cells.Count - 1; k > 0; k--)
        {
            int r = UnityEngine.Random.Range(0, k + 1);
            var tmp = cells[k];
            cells[k] = cells[r];
            cells[r] = tmp;
        }
        var mover = new ItemsMoveController(onFinished);
        for (int k = 0; k < tiles.Count; k++)
        {
            _mainField[cells[k].I, cells[k].J] = tiles[k];
        }
        for (int k = 0; k < tiles.Count; k++)
        {
            if (tiles[k].Coords.I != cells[k].I || tiles[k].Coords.J != cells[k].J)
            {
                tiles[k].Coords = cells[k];
                mover.Move(tiles[k], cells[k]);
            }
        }
        mover.Start();
    }

    #endregion
}
