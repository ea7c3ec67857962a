using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data.Seasons;
using UnityEngine;

/// <summary>
/// The board's part for its pieces: placing each piece of the level, what the board does for a
/// piece when it is hit or removed, and the pieces' turn after each move (explosives, sand, nets,
/// crows, sheep, hives and bees, nests and locusts, lairs, moles, broken pieces, the twister,
/// cabbage butterflies).
/// </summary>
public partial class FieldController
{
    public int cabbageButterfliesCount;
    public bool delayCabbageDestructionByPlough;

    private readonly List<Bee> _bees = new List<Bee>();
    private readonly List<Locust> _locusts = new List<Locust>();
    private readonly List<Cabbage> _delayedCabbages = new List<Cabbage>();
    private TilesDestroyer _pieceDestroyer;
    private bool _spreadDamagedInTurn;
    private bool _netDamagedInTurn;
    private int _hivesSpawning;
    private bool _twisterMoving;

    #region placing

    private void CreateBackItem(CellValue value)
    {
        var coords = new ItemCoords(value.i, value.j);
        switch (value.back)
        {
            case ItemType.BackItem:
                var backItem = FieldPrefabs.Create<BackItem>(coords, MainFieldParent, value.back, this);
                backItem.SetLevel(Math.Max(1, value.backLevel));
                _backField[coords.I, coords.J] = backItem;
                break;
            case ItemType.Beds:
                var beds = FieldPrefabs.Create<BedsItem>(coords, MainFieldParent, value.back, this);
                beds.SetLevel(Math.Max(1, value.backLevel));
                _backField[coords.I, coords.J] = beds;
                break;
            case ItemType.Crop:
                var crop = FieldPrefabs.Create<Crop>(coords, MainFieldParent, value.back, this);
                crop.SetType(value.crop);
                foreach (var c in crop.GetCoords())
                {
                    if (c.IsValid())
                    {
                        _backField[c.I, c.J] = crop;
                    }
                }
                break;
            case ItemType.Creek:
                var creek = FieldPrefabs.Create<Creek>(coords, MainFieldParent, value.back, this);
                creek.InitCreek(value.creek ?? new CreekValue());
                if (!value.leaf)
                {
                    Destroy(creek.DetachLeaf());
                }
                _backField[coords.I, coords.J] = creek;
                break;
            case ItemType.SnailLair:
                var snailLair = FieldPrefabs.Create<SnailLair>(coords, MainFieldParent, value.back, this);
                snailLair.InitLair(value.lair ?? new LairValue());
                _backField[coords.I, coords.J] = snailLair;
                break;
            case ItemType.RabbitLair:
                var rabbitLair = FieldPrefabs.Create<RabbitLair>(coords, MainFieldParent, value.back, this);
                rabbitLair.InitLair(value.lair ?? new LairValue());
                _backField[coords.I, coords.J] = rabbitLair;
                break;
            default:
                throw new ArgumentException("not a piece under the tiles: " + value.back);
        }
    }

    private void CreateMainItem(CellValue value)
    {
        var coords = new ItemCoords(value.i, value.j);
        BaseItem item;
        switch (value.type)
        {
            case ItemType.TileRed:
            case ItemType.TileGreen:
            case ItemType.TileBlue:
            case ItemType.TileYellow:
            case ItemType.TilePurple:
            case ItemType.TileOrange:
            case ItemType.TileWhite:
            case ItemType.SuperLongTile:
                CreateTile(coords, value.type);
                return;
            case ItemType.Acorn:
                item = FieldPrefabs.Create<Acorn>(coords, MainFieldParent, value.type, this);
                break;
            case ItemType.Acorn2:
                item = FieldPrefabs.Create<Acorn2>(coords, MainFieldParent, value.type, this);
                break;
            case ItemType.BottomItem:
            case ItemType.Manure:
            case ItemType.Glove:
            case ItemType.Hose:
            case ItemType.Bailer:
                item = FieldPrefabs.Create<BottomItem>(coords, MainFieldParent, value.type, this);
                break;
            case ItemType.Bush:
                var bush = FieldPrefabs.Create<Bush>(coords, MainFieldParent, value.type, this);
                bush.SetLevel(Math.Max(1, value.level));
                item = bush;
                break;
            case ItemType.Cannon:
                var cannon = FieldPrefabs.Create<Cannon>(coords, MainFieldParent, value.type, this);
                cannon.SetLives(Math.Max(1, value.level));
                item = cannon;
                break;
            case ItemType.Breaked:
                item = FieldPrefabs.Create<Breaked>(coords, MainFieldParent, value.type, this);
                break;
            case ItemType.Rock:
                item = FieldPrefabs.Create<Rock>(coords, MainFieldParent, value.type, this);
                break;
            case ItemType.Hole:
                item = FieldPrefabs.Create<Hole>(coords, MainFieldParent, value.type, this);
                break;
            case ItemType.Spider:
                item = FieldPrefabs.Create<Spider>(coords, MainFieldParent, value.type, this);
                break;
            case ItemType.Sheep:
                var sheep = FieldPrefabs.Create<Sheep>(coords, MainFieldParent, value.type, this);
                sheep.SetSheepRules(value.sheepSteps ?? new[] { 3 }, value.sheepClockWise ?? new[] { true });
                item = sheep;
                break;
            case ItemType.Crow:
                item = FieldPrefabs.Create<Crow>(coords, MainFieldParent, value.type, this);
                break;
            case ItemType.Hive:
                var hive = FieldPrefabs.Create<Hive>(coords, MainFieldParent, value.type, this);
                hive.SetHiveRules(value.hive ?? new BeeHiveValue());
                hive.SetSpawnImpl(SpawnBeeFromHive);
                item = hive;
                break;
            case ItemType.Nest:
                item = FieldPrefabs.Create<Nest>(coords, MainFieldParent, value.type, this);
                break;
            case ItemType.Mole:
                var mole = FieldPrefabs.Create<Mole>(coords, MainFieldParent, value.type, this);
                mole.InitMole();
                item = mole;
                break;
            case ItemType.Cabbage:
                var cabbage = FieldPrefabs.Create<Cabbage>(coords, MainFieldParent, value.type, this);
                cabbage.SetOrder(Cabbage.maxOrderNumber);
                Cabbage.maxOrderNumber++;
                if (value.level > 0)
                {
                    var butterfly = FieldPrefabs.Create<CabbageButterfly>(coords, MainFieldParent, ItemType.CabbageButterfly, this);
                    butterfly.SetButterflyLevel(value.level);
                    butterfly.RefreshAnimation(CabbageButterflyAnimationState.Idle);
                    cabbage.SetButterfly(butterfly);
                    cabbageButterfliesCount++;
                }
                item = cabbage;
                break;
            default:
                throw new ArgumentException("not a piece of the board: " + value.type);
        }
        _mainField[coords.I, coords.J] = item;
    }

    /// <summary>
    /// The layers a cell's piece carries, and the bee or locust sitting on it.
    /// </summary>
    private void ApplyLayers(CellValue value)
    {
        var coords = new ItemCoords(value.i, value.j);
        var item = GetBaseItem(coords);
        if (item == null)
        {
            return;
        }
        var tile = item as Tile;
        if (tile != null)
        {
            if (value.super != FigureType.Simple)
            {
                tile.ChangeSuperType(value.super);
                tile.CommitSuperLong();
            }
            if (value.upperLayer > 0) tile.SetUpperLayerState(value.upperLayer);
            if (value.explosive > 0) tile.SetExplosiveState(value.explosive);
            if (value.snail) tile.SetSnailState(true);
            if (value.rabbit) tile.SetRabbitState(true);
            if (value.upperLock > 0) tile.SetUpperLockState(value.upperLock);
            if (value.upperBlock > 0) tile.SetUpperBlockState(value.upperBlock);
        }
        var acorn = item as Acorn;
        if (acorn != null)
        {
            if (value.upperLock > 0) acorn.SetUpperLockState(value.upperLock);
            if (value.upperBlock > 0) acorn.SetUpperBlockState(value.upperBlock);
        }
        var acorn2 = item as Acorn2;
        if (acorn2 != null)
        {
            if (value.upperLock > 0) acorn2.SetUpperLockState(value.upperLock);
            if (value.upperBlock > 0) acorn2.SetUpperBlockState(value.upperBlock);
        }
        var bottom = item as BottomItem;
        if (bottom != null)
        {
            if (value.upperLock > 0) bottom.SetUpperLockState(value.upperLock);
            if (value.upperBlock > 0) bottom.SetUpperBlockState(value.upperBlock);
        }
        if (value.spread && item is ISpreadable)
        {
            ((ISpreadable)item).SetSpreadState(true);
        }
        if (value.net && item is INetInteractable)
        {
            ((INetInteractable)item).SetNetState(true);
        }
        if (value.root > 0 && item is SelectableItem)
        {
            ((SelectableItem)item).SetRootType(value.root);
        }
        if (value.cocoon)
        {
            if (tile != null) tile.SetCocoonState(true);
            if (acorn != null) acorn.SetCocoonState(true);
            if (acorn2 != null) acorn2.SetCocoonState(true);
        }
        if (value.locust > 0)
        {
            AddLocustAt(coords, value.locust);
        }
        if (value.bee > 0)
        {
            var bee = CreateBee(coords, value.bee);
            SetBeeOn(coords, true);
            bee.Coords = coords;
        }
    }

    /// <summary>
    /// Settings of the whole level that pieces read at the start; and the acorn notice.
    /// </summary>
    private void InitPieces()
    {
        if (_level.twister != null)
        {
            var twister = FieldPrefabs.Create<Twister>(new ItemCoords(-1, -1), MainFieldParent, ItemType.Twister, this);
            twister.SetData(_level.twister);
            _twister = twister;
        }
        // A super tile the player won (an ad's reward) is delivered onto a plain tile.
        var plain = GetMainItems().OfType<Tile>().Where(t => t.IsClearTile()).ToList();
        if (UserDataHolder.PlayerGotSupertile() && plain.Count > 0)
        {
            UserDataHolder.ConsumePlayerSuperTile();
            StartCoroutine(plain[UnityEngine.Random.Range(0, plain.Count)].PlayDeliveryAnimation());
        }
    }

    private Twister _twister;

    #endregion

    #region cell tests

    public bool IsSnailLair(ItemCoords coords)
    {
        return GetBackItem(coords) is SnailLair;
    }

    public bool IsRabbitLair(ItemCoords coords)
    {
        return GetBackItem(coords) is RabbitLair;
    }

    public bool IsCreek(ItemCoords coords)
    {
        return GetBackItem(coords) is Creek;
    }

    public bool IsOnCrop(ItemCoords coords)
    {
        return GetBackItem(coords) is Crop;
    }

    public bool IsOnBeds(ItemCoords coords)
    {
        return GetBackItem(coords) is BedsItem;
    }

    /// <summary>
    /// One of the eight cells around a sheep.
    /// </summary>
    public bool IsNearSheep(ItemCoords coords)
    {
        for (int di = -1; di <= 1; di++)
        {
            for (int dj = -1; dj <= 1; dj++)
            {
                if ((di != 0 || dj != 0) && GetBaseItem(new ItemCoords(coords.I + di, coords.J + dj)) is Sheep)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// A crop is held while one of its cells carries anything but a free tile.
    /// </summary>
    public bool CropIsLocked(Crop crop)
    {
        foreach (var c in crop.GetCoords())
        {
            var item = GetBaseItem(c);
            if (item != null && !(item is Tile && item.IsCanDamageSubstrateField()))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A hit on a cell reaches the piece under its piece when nothing covers that one: back items
    /// and beds; a crop when the piece lets the ground be hit and no cell of the crop is held.
    /// </summary>
    private bool IsBackDamagedByHit(BaseItem main, BaseItem back)
    {
        if (back is Crop)
        {
            return (main == null || main.IsCanDamageSubstrateField()) && !CropIsLocked((Crop)back);
        }
        return (back is BackItem || back is BedsItem) && (main == null || main.IsCanDamageBackField());
    }

    #endregion

    #region reports from pieces

    public void SpreadDamaged()
    {
        _spreadDamagedInTurn = true;
    }

    public void NetDamaged()
    {
        _netDamagedInTurn = true;
    }

    /// <summary>
    /// A root lost a level; a fully damaged root goes away.
    /// </summary>
    public void OnRootDamaged(ItemCoords coords)
    {
        var item = GetBaseItem(coords) as SelectableItem;
        if (item != null && item.IsRootFullDamaged())
        {
            item.SetRootType(0);
        }
    }

    /// <summary>
    /// A moved tile or a hit starts the turn: the board forgets the last turn's sand and net
    /// hits.
    /// </summary>
    private void OnTurnStarted()
    {
        _spreadDamagedInTurn = false;
        _netDamagedInTurn = false;
        foreach (var cabbage in GetMainItems().OfType<Cabbage>())
        {
            cabbage.ResetHitStatus();
        }
    }

    /// <summary>
    /// A piece next to the player's chain: a nest disturbed by it skips its next turn.
    /// </summary>
    private void OnPieceNearChain(BaseItem item)
    {
        if (item is Nest)
        {
            ((Nest)item).SkipNextTurn();
        }
    }

    /// <summary>
    /// A piece other than a tile went off the board.
    /// </summary>
    private void OnPieceRemoved(BaseItem item)
    {
        if (item is Crop)
        {
            RemoveBackItem(item);
        }
    }

    #endregion

    #region bees

    public Bee GetBee(ItemCoords coords)
    {
        return _bees.FirstOrDefault(b => b != null && b.Coords.I == coords.I && b.Coords.J == coords.J);
    }

    public List<Bee> GetBees()
    {
        return _bees;
    }

    public void DestroyBee(Bee bee)
    {
        _bees.Remove(bee);
        SetBeeOn(bee.Coords, false);
    }

    public void HiveDoneSpawn()
    {
        _hivesSpawning--;
    }

    private Bee CreateBee(ItemCoords coords, int level)
    {
        var bee = FieldPrefabs.Create<Bee>(coords, MainFieldParent, ItemType.Bee, this);
        bee.SetBeeLevel(level);
        _bees.Add(bee);
        return bee;
    }

    private void SetBeeOn(ItemCoords coords, bool isOnBee)
    {
        var target = GetBaseItem(coords) as IBeeAvailable;
        if (target != null)
        {
            target.SetBeeState(isOnBee);
        }
    }

    /// <summary>
    /// A hive's new bee: it flies from the hive to the nearest cell it can land on.
    /// </summary>
    private void SpawnBeeFromHive(ItemCoords hiveCoords, int level, bool fromHive)
    {
        var bee = CreateBee(hiveCoords, level);
        bee.justFromHive = fromHive;
        var targets = GetMainItems().Where(item => GetBee(item.Coords) == null
            && bee.CanStepOn(item, GetBackItem(item.Coords), _level.bee)).ToList();
        if (targets.Count == 0)
        {
            _bees.Remove(bee);
            Destroy(bee.gameObject);
            return;
        }
        int nearest = targets.Min(t => Distance(t.Coords, hiveCoords));
        var near = targets.Where(t => Distance(t.Coords, hiveCoords) == nearest).ToList();
        var target = near[UnityEngine.Random.Range(0, near.Count)];

        bee.Coords = target.Coords;
        SetBeeOn(target.Coords, true);
        bee.AnimateJump();
        _flyingBees++;
        var mover = new ItemsMoveController(() =>
        {
            bee.LandJump();
            _flyingBees--;
        });
        mover.Move(bee, target.Coords);
        mover.Start();
    }

    private int _flyingBees;

    private static int Distance(ItemCoords a, ItemCoords b)
    {
        return Math.Abs(a.I - b.I) + Math.Abs(a.J - b.J);
    }

    #endregion

    #region locusts

    public List<Locust> GetLocusts()
    {
        return _locusts;
    }

    public Locust GetLocust(ItemCoords coords)
    {
        return _locusts.FirstOrDefault(l => l != null && l.Coords.I == coords.I && l.Coords.J == coords.J);
    }

    public void DestroyLocust(Locust locust)
    {
        _locusts.Remove(locust);
        SetLocustOn(locust.Coords, false);
        Destroy(locust.gameObject);
    }

    /// <summary>
    /// A nest hatches a locust: it jumps from the nest to a free cell it can reach.
    /// </summary>
    public void AddLocust(ItemCoords coords, int level)
    {
        var locust = FieldPrefabs.Create<Locust>(coords, MainFieldParent, ItemType.Locust, this);
        locust.LocustLevel = level;
        _locusts.Add(locust);
        var moves = GetLocustTargets(locust);
        if (moves.Count == 0)
        {
            DestroyLocust(locust);
            return;
        }
        JumpLocust(locust, moves[UnityEngine.Random.Range(0, moves.Count)]);
    }

    private Locust AddLocustAt(ItemCoords coords, int level)
    {
        var locust = FieldPrefabs.Create<Locust>(coords, MainFieldParent, ItemType.Locust, this, l => l.LocustLevel = level);
        _locusts.Add(locust);
        SetLocustOn(coords, true);
        return locust;
    }

    private List<ItemCoords> GetLocustTargets(Locust locust)
    {
        var result = new List<ItemCoords>();
        foreach (var move in locust.GetAllPossibleMoves())
        {
            var c = locust.Coords + move;
            var item = GetBaseItem(c);
            if (item != null && locust.CanStepOn(item) && GetLocust(c) == null)
            {
                result.Add(c);
            }
        }
        return result;
    }

    private void JumpLocust(Locust locust, ItemCoords target)
    {
        if (locust.Coords.IsValid() && GetLocust(locust.Coords) == locust)
        {
            SetLocustOn(locust.Coords, false);
        }
        locust.Coords = target;
        SetLocustOn(target, true);
        locust.AnimateJump();
        _jumpingLocusts++;
        var mover = new ItemsMoveController(() => _jumpingLocusts--);
        mover.Move(locust, target);
        mover.Start();
    }

    private int _jumpingLocusts;

    private void SetLocustOn(ItemCoords coords, bool isOnLocust)
    {
        var item = GetBaseItem(coords);
        if (item is Tile) ((Tile)item).SetLocusState(isOnLocust);
        if (item is Acorn) ((Acorn)item).SetLocusState(isOnLocust);
        if (item is Acorn2) ((Acorn2)item).SetLocusState(isOnLocust);
    }

    #endregion

    #region other pieces

    /// <summary>
    /// A hit mole hides (removed == false); when its hide clip ends it leaves the board
    /// (removed == true) and the cell is filled again.
    /// </summary>
    public void DestroyMole(ItemCoords coords, bool removed)
    {
        var mole = GetBaseItem(coords) as Mole;
        if (mole == null)
        {
            return;
        }
        if (!removed)
        {
            _molesHiding.Add(mole);
            mole.StartDestroyAnim();
            return;
        }
        _molesHiding.Remove(mole);
        _mainField[coords.I, coords.J] = null;
        Destroy(mole.gameObject);
        if (!_inputLocked)
        {
            _inputLocked = true;
            DropItems(() => _inputLocked = false);
        }
    }

    public void DestroyBreaked(ItemCoords coords)
    {
        var item = GetBaseItem(coords) as Breaked;
        if (item != null)
        {
            _mainField[coords.I, coords.J] = null;
            Destroy(item.gameObject);
        }
    }

    /// <summary>
    /// With no butterfly left, the cabbages go.
    /// </summary>
    public void CheckCabbageState()
    {
        if (cabbageButterfliesCount > 0 || _currentDestroyer == null)
        {
            return;
        }
        foreach (var cabbage in GetMainItems().OfType<Cabbage>().ToList())
        {
            if (GetDolphinUsage())
            {
                _delayedCabbages.Add(cabbage);
            }
            cabbage.Selfdestroy(_currentDestroyer);
        }
    }

    /// <summary>
    /// A butterfly's boom: the free tiles around it are wrapped in cocoons.
    /// </summary>
    public void SpawnCocoons(ItemCoords coords)
    {
        foreach (var c in FieldTools.GetValidLittleCross(coords))
        {
            var tile = GetBaseItem(c) as Tile;
            if (tile != null && CanFall(tile))
            {
                tile.SetCocoonState(true);
            }
        }
    }

    /// <summary>
    /// The twister landed on the tile it chose: it throws that tile to the place of the other
    /// one, which takes the first one's place.
    /// </summary>
    public void OnTwisterMoveFinished(Twister twister)
    {
        var mover = new ItemsMoveController(() => _twisterMoving = false);
        var a = _twisterPicked.Coords;
        var b = _twisterOther.Coords;
        _mainField[a.I, a.J] = _twisterOther;
        _mainField[b.I, b.J] = _twisterPicked;
        _twisterPicked.Coords = b;
        _twisterOther.Coords = a;
        mover.Move((MovingItem)_twisterPicked, b);
        mover.Move((MovingItem)_twisterOther, a);
        mover.Start();
    }

    private BaseItem _twisterPicked;
    private BaseItem _twisterOther;

    /// <summary>
    /// The twister flies to a tile it may move, its rules weighing colours and super tiles.
    /// </summary>
    private IEnumerator TwisterTurn()
    {
        if (_twister == null)
        {
            yield break;
        }
        var candidates = GetMainItems().Where(Twister.CanJump).ToList();
        if (candidates.Count < 2)
        {
            yield break;
        }
        _twisterPicked = _twister.GetRandomTile(candidates);
        if (_twisterPicked == null)
        {
            yield break;
        }
        candidates.Remove(_twisterPicked);
        _twisterOther = candidates[UnityEngine.Random.Range(0, candidates.Count)];
        _twister.SetTargetCoords(_twisterPicked.Coords);
        _twisterMoving = true;
        var flight = new ItemsMoveController(() => { });
        flight.Move(_twister, _twisterPicked.Coords);
        flight.Start();
        while (_twisterMoving)
        {
            yield return null;
        }
    }

    private TilesDestroyer _currentDestroyer;

    #endregion

    #region the pieces' turn

    /// <summary>
    /// After a move has fallen: each kind of piece takes its turn, one after another, waiting for
    /// what moves.
    /// </summary>
    private void PiecesTurn(Action onFinished)
    {
        StartCoroutine(PiecesTurnRoutine(onFinished));
    }

    /// <summary>
    /// After a booster's fall the pieces do not take a turn; cabbages the plow spared go now.
    /// </summary>
    private void AfterBonusFall(Action onFinished)
    {
        if (delayCabbageDestructionByPlough)
        {
            delayCabbageDestructionByPlough = false;
            var destroyer = new TilesDestroyer(this, d =>
            {
                _hitsOfDestroyer.Remove(d);
                DropItems(onFinished);
            });
            foreach (var cabbage in _delayedCabbages)
            {
                if (cabbage != null)
                {
                    cabbage.DelayedSelfdestroy(destroyer);
                }
            }
            _delayedCabbages.Clear();
            destroyer.Start();
            return;
        }
        onFinished();
    }

    private IEnumerator PiecesTurnRoutine(Action onFinished)
    {
        if (ExplosivesTurn())
        {
            // An explosive went off: the level is lost, the board stays as it is.
            onFinished();
            yield break;
        }
        SpreadTurn();
        NetTurn();
        CrowsTurn();
        yield return SheepTurn();
        yield return HivesTurn();
        yield return BeesTurn();
        yield return LocustsTurn();
        yield return LairsTurn();
        SnailsTurn();
        BreakedTurn();
        MolesTurn();
        yield return ButterfliesTurn();
        CreeksTurn();
        yield return TwisterTurn();
        while (_molesHiding.Count > 0)
        {
            yield return null;
        }
        yield return Refill();
        onFinished();
    }

    /// <summary>
    /// Waits for the items that the given moves send on their way.
    /// </summary>
    private IEnumerator WaitMoves(Action<ItemsMoveController> moves)
    {
        bool done = false;
        var mover = new ItemsMoveController(() => done = true);
        moves(mover);
        mover.Start();
        while (!done)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Fills the cells that pieces left empty during their turn.
    /// </summary>
    private IEnumerator Refill()
    {
        bool empty = false;
        for (int i = 0; i < SIZE; i++)
        {
            for (int j = 0; j < SIZE; j++)
            {
                empty |= _isCell[i, j] && _mainField[i, j] == null;
            }
        }
        if (!empty)
        {
            yield break;
        }
        bool done = false;
        DropItems(() => done = true);
        while (!done)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Explosive tiles count a move down. One that reaches zero goes off and loses the level,
    /// unless the player's coins pay the bribe that gives it five more moves.
    /// </summary>
    private bool ExplosivesTurn()
    {
        foreach (var tile in GetMainItems().OfType<Tile>().Where(t => t.IsExplosive()).ToList())
        {
            if (!tile.DecreaseExplosive())
            {
                continue;
            }
            if (UserDataHolder.TryToConsumeBribeForExplosives())
            {
                UserDataHolder.bribeExplosiveTimes++;
                UserDataHolder.WriteUserData();
                tile.IncreaseExplosive();
            }
            else
            {
                tile.explosionApprove = true;
                SoundManager.PlaySound(SoundType.ExplosionBomb);
                TaskController.LooseByExplosion();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// After a move in which no sand was hit, the sand takes one free neighbour.
    /// </summary>
    private void SpreadTurn()
    {
        if (_spreadDamagedInTurn)
        {
            return;
        }
        var targets = new List<ISpreadable>();
        foreach (var source in GetMainItems().Where(item => item is ISpreadable && ((ISpreadable)item).IsOnSpread()))
        {
            targets.AddRange(FieldTools.GetTypedLittleCross<ISpreadable>(_mainField, source.Coords)
                .Where(t => t.CanBeTargetForSpread(_level.spread) && !targets.Contains(t)));
        }
        if (targets.Count > 0)
        {
            targets[UnityEngine.Random.Range(0, targets.Count)].SetSpreadState(true);
        }
    }

    /// <summary>
    /// After a move in which no net was torn, the net (or a spider) weaves over one neighbour
    /// that it can catch.
    /// </summary>
    private void NetTurn()
    {
        if (_netDamagedInTurn)
        {
            return;
        }
        var sources = GetMainItems().Where(item => item is INetInteractable && ((INetInteractable)item).CanBeSourceForNet()
            || item is Spider).ToList();
        var targets = new List<INetInteractable>();
        foreach (var source in sources)
        {
            targets.AddRange(FieldTools.GetTypedLittleCross<INetInteractable>(_mainField, source.Coords)
                .Where(t => t.CanBeTargetForNet() && (!(t is Tile) || Net.CanCatch((Tile)t)) && !targets.Contains(t)));
        }
        if (targets.Count == 0)
        {
            return;
        }
        targets[UnityEngine.Random.Range(0, targets.Count)].SetNetState(true, true);
        foreach (var spider in sources.OfType<Spider>())
        {
            spider.PlayWeaverAnim();
        }
    }

    /// <summary>
    /// A crow not hit again in this turn gets its life back; the next turn starts unbeaten.
    /// </summary>
    private void CrowsTurn()
    {
        foreach (var crow in GetMainItems().OfType<Crow>().ToList())
        {
            crow.RecoverCrow();
            crow.SetNotBeatenState();
        }
    }

    /// <summary>
    /// A sheep whose count runs out spins the free tiles of the eight cells around it one place
    /// on, the way its rule says.
    /// </summary>
    private IEnumerator SheepTurn()
    {
        var spins = new List<KeyValuePair<Sheep, bool>>();
        foreach (var sheep in GetMainItems().OfType<Sheep>().ToList())
        {
            if (sheep.SheepTurn())
            {
                spins.Add(new KeyValuePair<Sheep, bool>(sheep, sheep.ClockWiseRotation()));
            }
        }
        if (spins.Count == 0)
        {
            yield break;
        }
        yield return WaitMoves(mover =>
        {
            foreach (var spin in spins)
            {
                RotateAround(spin.Key.Coords, spin.Value, mover);
            }
        });
    }

    private void RotateAround(ItemCoords center, bool clockWise, ItemsMoveController mover)
    {
        var ring = new[] { new ItemCoords(-1, -1), new ItemCoords(0, -1), new ItemCoords(1, -1), new ItemCoords(1, 0),
            new ItemCoords(1, 1), new ItemCoords(0, 1), new ItemCoords(-1, 1), new ItemCoords(-1, 0) }
            .Select(offset => center + offset)
            .Where(c => c.IsValid() && _mainField[c.I, c.J] is Tile && CanFall(_mainField[c.I, c.J]))
            .ToList();
        if (!clockWise)
        {
            ring.Reverse();
        }
        if (ring.Count < 2)
        {
            return;
        }
        var tiles = ring.Select(c => (Tile)_mainField[c.I, c.J]).ToList();
        for (int k = 0; k < tiles.Count; k++)
        {
            var target = ring[(k + 1) % ring.Count];
            _mainField[target.I, target.J] = tiles[k];
            tiles[k].Coords = target;
            mover.Move(tiles[k], target);
        }
    }

    /// <summary>
    /// Hives whose count is reached release a bee, within the level's bee cap.
    /// </summary>
    private IEnumerator HivesTurn()
    {
        foreach (var hive in GetMainItems().OfType<Hive>().ToList())
        {
            if (hive.UpdateHiveSpawn(_bees.Count + _hivesSpawning))
            {
                _hivesSpawning++;
                hive.SpawnBee();
            }
        }
        while (_hivesSpawning > 0 || _flyingBees > 0)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Each bee flies on to a free cell next to it that it can land on; not a bee that came from
    /// its hive in this turn, nor one whose cell holds it (IBeeAvailable.CanBeeFlyAway).
    /// </summary>
    private IEnumerator BeesTurn()
    {
        var flights = new List<KeyValuePair<Bee, ItemCoords>>();
        foreach (var bee in _bees.ToList())
        {
            if (bee.justFromHive)
            {
                bee.justFromHive = false;
                continue;
            }
            var from = GetBaseItem(bee.Coords) as IBeeAvailable;
            if (from != null && !from.CanBeeFlyAway())
            {
                continue;
            }
            var targets = FieldTools.GetTypedLittleCross<BaseItem>(_mainField, bee.Coords)
                .Where(item => GetBee(item.Coords) == null && !flights.Any(f => f.Value.I == item.Coords.I && f.Value.J == item.Coords.J)
                    && bee.CanStepOn(item, GetBackItem(item.Coords), _level.bee)).ToList();
            if (targets.Count > 0)
            {
                flights.Add(new KeyValuePair<Bee, ItemCoords>(bee, targets[UnityEngine.Random.Range(0, targets.Count)].Coords));
            }
        }
        if (flights.Count == 0)
        {
            yield break;
        }
        yield return WaitMoves(mover =>
        {
            foreach (var flight in flights)
            {
                SetBeeOn(flight.Key.Coords, false);
                flight.Key.Coords = flight.Value;
                SetBeeOn(flight.Value, true);
                flight.Key.AnimateJump();
                mover.Move(flight.Key, flight.Value);
            }
        });
        foreach (var flight in flights)
        {
            flight.Key.LandJump();
        }
    }

    /// <summary>
    /// Nests count their turn (one that was disturbed skips it) and hatch; then every locust
    /// jumps to a cell it can reach.
    /// </summary>
    private IEnumerator LocustsTurn()
    {
        var jumping = _locusts.ToList();
        foreach (var nest in GetMainItems().OfType<Nest>().ToList())
        {
            nest.NestStep();
        }
        foreach (var locust in jumping)
        {
            if (locust == null || !_locusts.Contains(locust))
            {
                continue;
            }
            var moves = GetLocustTargets(locust);
            if (moves.Count > 0)
            {
                JumpLocust(locust, moves[UnityEngine.Random.Range(0, moves.Count)]);
            }
        }
        while (_jumpingLocusts > 0)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Lairs whose count is reached turn the plain tile on them into a rabbit or a snail of a
    /// colour of their own. Rabbits beyond what the goals still ask for do not count.
    /// </summary>
    private IEnumerator LairsTurn()
    {
        int animating = 0;
        for (int j = 0; j < SIZE; j++)
        {
            for (int i = 0; i < SIZE; i++)
            {
                var tile = _mainField[i, j] as Tile;
                var rabbitLair = _backField[i, j] as RabbitLair;
                if (rabbitLair != null && rabbitLair.CheckCanSpawn() && tile != null && tile.IsSimpleTile() && !tile.IsRabbitBlockerTile())
                {
                    int rabbits = GetMainItems().OfType<Tile>().Count(t => t.IsTileRabbit() && t.rabbitTaskCounting);
                    tile.Type = rabbitLair.ChooseColor();
                    tile.SetRabbitState(true);
                    tile.rabbitTaskCounting = rabbits < RabbitLair.MaxTaskRabbits(TaskController.GetTasks());
                    rabbitLair.WasSpawned();
                    animating++;
                    rabbitLair.AnimateSpawnLair(tile, () =>
                    {
                        // The rabbit hops out of its lair onto the tile.
                        tile.RabbitJumpAnimation();
                        animating--;
                    });
                }
                var snailLair = _backField[i, j] as SnailLair;
                if (snailLair != null && snailLair.CheckSpawn(GetMainItems().OfType<Tile>().Count(t => t.IsTileSnail()))
                    && tile != null && tile.IsSimpleTile())
                {
                    tile.Type = snailLair.ChooseColor();
                    tile.SetSnailState(true);
                    tile.snailDelayed = true;
                    snailLair.WasSpawned();
                    snailLair.AnimateLair();
                    // The snail crawls out from under the leaf.
                    StartCoroutine(tile.SnailMoveAnimation());
                }
            }
        }
        while (animating > 0)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Every snail on the board, but one that came out of its lair in this turn, crawls to the
    /// moves and eats one. When they would eat the last moves, the player's coins pay the bribe
    /// that sends them away hungry this time.
    /// </summary>
    private void SnailsTurn()
    {
        var snails = GetMainItems().OfType<Tile>().Where(t => t.IsTileSnail()).ToList();
        foreach (var snail in snails)
        {
            snail.snailWantsToEatMoves = !snail.snailDelayed;
            snail.snailDelayed = false;
        }
        var hungry = snails.Where(t => t.snailWantsToEatMoves).ToList();
        if (hungry.Count == 0 || TaskController.GetCurrentMoves() == 0 || TaskController.IsAllTasksDone())
        {
            return;
        }
        bool bribed = hungry.Count >= TaskController.GetCurrentMoves() && UserDataHolder.TryToConsumeBribeForSnails();
        if (bribed)
        {
            UserDataHolder.bribeSnailsTimes++;
            UserDataHolder.WriteUserData();
        }
        foreach (var snail in hungry)
        {
            snail.snailWantsToEatMoves = false;
            if (!bribed)
            {
                StartCoroutine(snail.SnailMoveAnimation());
                TaskController.ReportMoveEaten();
            }
        }
    }

    private void BreakedTurn()
    {
        foreach (var breaked in GetMainItems().OfType<Breaked>().ToList())
        {
            breaked.BreakedStep();
        }
    }

    /// <summary>
    /// While the goals still ask for moles and none is out, a mole comes up in place of a plain
    /// tile.
    /// </summary>
    private void MolesTurn()
    {
        if (TaskController.GetTaskCount(TaskType.Mole) <= 0 || GetMainItems().Any(item => item is Mole))
        {
            return;
        }
        var tiles = GetMainItems().Where(item => Mole.CanDestroy(item, _level.mole)).ToList();
        if (tiles.Count == 0)
        {
            return;
        }
        var tile = (Tile)tiles[UnityEngine.Random.Range(0, tiles.Count)];
        var coords = tile.Coords;
        _mainField[coords.I, coords.J] = null;
        tile.Deactivate(_poolParent);
        _tilesPool.Add(tile);
        var mole = FieldPrefabs.Create<Mole>(coords, MainFieldParent, ItemType.Mole, this);
        mole.InitMole();
        _mainField[coords.I, coords.J] = mole;
    }

    private readonly HashSet<Mole> _molesHiding = new HashSet<Mole>();

    /// <summary>
    /// A butterfly whose cabbage was not hit in this move flies on to the next free cabbage;
    /// where it lands, it booms and wraps the tiles around in cocoons.
    /// </summary>
    private IEnumerator ButterfliesTurn()
    {
        var cabbages = GetMainItems().OfType<Cabbage>().OrderBy(c => c.GetOrderNumber()).ToList();
        var flights = new List<KeyValuePair<CabbageButterfly, Cabbage>>();
        foreach (var cabbage in cabbages)
        {
            if (!cabbage.ContainsButterfly() || cabbage.WasDamaged())
            {
                continue;
            }
            int index = cabbages.IndexOf(cabbage);
            Cabbage target = null;
            for (int k = 1; k < cabbages.Count && target == null; k++)
            {
                var next = cabbages[(index + k) % cabbages.Count];
                if (!next.ContainsButterfly() && !flights.Any(f => f.Value == next))
                {
                    target = next;
                }
            }
            if (target == null)
            {
                continue;
            }
            var butterfly = cabbage.GetButterfly();
            cabbage.TakeOFFButterfly();
            flights.Add(new KeyValuePair<CabbageButterfly, Cabbage>(butterfly, target));
        }
        if (flights.Count == 0)
        {
            yield break;
        }
        yield return WaitMoves(mover =>
        {
            foreach (var flight in flights)
            {
                flight.Key.needToMove = true;
                flight.Value.SetButterfly(flight.Key);
                mover.Move(flight.Key, flight.Value.Coords);
            }
        });
    }

    /// <summary>
    /// Leaves drift one cell down their creek; through a portal they come out at its twin.
    /// </summary>
    private void CreeksTurn()
    {
        var creeks = new List<Creek>();
        foreach (var item in _backField)
        {
            if (item is Creek && !creeks.Contains((Creek)item))
            {
                creeks.Add((Creek)item);
            }
        }
        var moves = new List<KeyValuePair<GameObject, Creek>>();
        foreach (var creek in creeks.Where(c => c.GetLeaf() != null))
        {
            var next = NextCreek(creek, creeks);
            if (next != null && next != creek)
            {
                moves.Add(new KeyValuePair<GameObject, Creek>(creek.DetachLeaf(), next));
            }
        }
        foreach (var move in moves)
        {
            move.Value.AttachLeaf(move.Key);
        }
    }

    private static Creek NextCreek(Creek creek, List<Creek> creeks)
    {
        if (creek.PortalType == CreekPortalType.In)
        {
            var exit = creeks.FirstOrDefault(c => c.PortalType == CreekPortalType.Out && c.PortalGroup == creek.PortalGroup);
            if (exit != null)
            {
                return exit;
            }
        }
        var group = creeks.Where(c => c.Group == creek.Group).OrderBy(c => c.Step).ToList();
        var following = group.FirstOrDefault(c => c.Step > creek.Step);
        return following ?? group.FirstOrDefault();
    }

    #endregion
}
