/*
 * Models one coloured board tile and the states that can sit on it: root, spread, upper block,
 * upper lock, net, cocoon, locust, bee, snail, rabbit, an upper layer and an explosive countdown.
 * A TilesDestroyer calls Damage, DamageAsCenter or DamageAsNearItem, and each starts a coroutine.
 * That coroutine removes one covering state or the tile itself, reports to the task controller,
 * and then calls the destroyer's OnSingleTileDamaged. Most state setters end in RefreshGraphics,
 * which rebuilds the sprites from the private fields, so state must be changed before a redraw.
 * Most Is and CanBe queries follow one gate: a covering state makes the tile unselectable and
 * shields it.
 */
using System.Collections;
using UnityEngine;

public class Tile : SelectableItem, ISpreadable, IBeeAvailable, INetInteractable
{
    public GameObject SnailGraphics;
    public tk2dSprite SnailShellSprite;
	public GameObject RabbitGraphics;
	public tk2dSpriteAnimator RabbitAnimation;
    /// <summary>
    /// Current bonus shape, where Simple means no bonus. RefreshGraphics picks the indicator clip
    /// from it, and PerformDamage picks the lightning pattern.
    /// </summary>
    public FigureType _superType;
    public tk2dSpriteAnimator SpriteSuperIndicatior;
    public tk2dSpriteAnimator SpriteDeliveryIndicatior;
    public Color SpriteDeliveryStartColor;
    public Color SpriteDeliveryFinishColor;
    public GameObject UpperLayer;
    public tk2dSpriteAnimator UpperLockAnimator;
    public tk2dSpriteAnimator UpperBlockAnimator;
    public GameObject SpreadGraphics;
    public GameObject NetGraphics;
    public tk2dSprite CocoonGraphics;
	public TextMesh ExplosiveTextMesh;
    /// <summary>
    /// Type and bonus saved while a cocoon masks the tile; SetCocoonState(false) writes them back.
    /// </summary>
    public FigureType _preserveCocoonFigureType;
    public ItemType _preserveCocoonType;
    /// <summary>
    /// Set when DecreaseExplosive reaches zero and cleared again by IncreaseExplosive.
    /// </summary>
    public bool IsDelayedExplosive;
    /// <summary>
    /// When false, a destroyed rabbit is not reported to the task controller. SetRabbitState(true)
    /// turns it back on.
    /// </summary>
    public bool rabbitTaskCounting = true;
    
    public bool snailWantsToEatMoves;
    public bool snailDelayed;
    public GameObject CocoonDeathAnimation;
    
    /// <summary>
    /// Guards against overlapping damage. A damage coroutine clears it while it applies an effect
    /// and sets it again after its wait, so a hit arriving in that window only waits and reports.
    /// </summary>
    bool _canDamage = true;
    /// <summary>
    /// 0 means no upper layer. Levels 1 and 2 select different sprites in RefreshUpperLayerGraphics
    /// and are read by IsWithWorm and IsWithRedBug.
    /// </summary>
    int _upperLayerLevel = 0;
    /// <summary>
    /// -1 means not explosive. A positive value is the number of steps left, shown by
    /// ExplosiveTextMesh.
    /// </summary>
    int _explosiveSteps = -1;
    /// <summary>
    /// Remaining hits of the upper lock; the graphics handle levels 1 and 2.
    /// </summary>
    int _upperLockLevel = 0;
    /// <summary>
    /// Remaining hits of the upper block; the graphics and break clips cover levels 1 to 5.
    /// </summary>
    int _upperBlockLevel = 0;
    public bool explosionApprove = false;
    bool _isOnSpread;
    bool _isOnCocoon;
    bool _isOnLocust;
    bool _isOnNet;
    bool _isOnBee;
    bool _isSnail;
    bool _isRabbit;

    void Awake()
    {
        // Parenting the bonus indicator under the main graphics makes it follow that transform's
        // position and scale.
        SpriteSuperIndicatior.transform.parent = MainGraphicsTransform;
        // Both handlers redraw the tile when a break clip ends, and that redraw is what finally
        // hides a lock or block that has reached level 0.
        UpperLockAnimator.AnimationCompleted += OnUpperLock_AnimationCompleted;
        UpperBlockAnimator.AnimationCompleted += OnUpperBlock_AnimationCompleted;
       
    }
    void OnDestroy()
    {
        // Unsubscribing mirrors Awake, so the animators keep no handler pointing at a destroyed
        // tile.
        UpperLockAnimator.AnimationCompleted -= OnUpperLock_AnimationCompleted;
        UpperBlockAnimator.AnimationCompleted -= OnUpperBlock_AnimationCompleted;
    }
    public override void Damage(TilesDestroyer destroyer)
    {
        _currentDestroyer = destroyer;
        // A locust or bee takes the hit instead of the tile unless its IsBlockedBy check says this
        // tile blocks it. The bee branch is tested only when the locust branch does not apply. If
        // the controller finds no creature at these coordinates, execution falls through to
        // damaging the tile.
        if (IsOnLocust() && Locust.IsBlockedBy(this) == false)
        {
            Locust targetLocust = MyFieldController.GetLocust(Coords);
            if (targetLocust != null)
            {
                targetLocust.Damage(_currentDestroyer);
                return;
            }
        }
        else if (IsOnBee() && Bee.IsBlockedBy(this) == false)
        {
            Bee targetBee = MyFieldController.GetBee(Coords);
            if (targetBee != null)
            {
                targetBee.Damage(_currentDestroyer);
                return;
            }
        }
        StartCoroutine(PerformDamage(false));
    }
    public override void DamageAsNearItem(TilesDestroyer destroyer)
    {
        _currentDestroyer = destroyer;
        // Near damage only removes a root level, spread, block level or cocoon, and it never
        // destroys the tile itself.
        StartCoroutine(PerformNearDamage());
    }
    
    public override void DamageAsCenter(TilesDestroyer destroyer)
    {
        _currentDestroyer = destroyer;
        // A center hit reports the tile but keeps it on the board; see the asCenter branch in
        // PerformDamage.
        StartCoroutine(PerformDamage(true));
    }
    
    public override void Move(ItemCoords target, ItemsMoveController currentController)
    {
        StopJumpAnim();
        base.Move(target, currentController);
    }
    public override bool IsCanDamageBackField()
    {
        // True only when no covering state is present. Selection, back-field damage and substrate
        // damage all depend on this gate.
        if (IsOnSpread() == false && IsInUpperBlock() == false && IsUpperLocked() == false
            && IsOnLocust() == false && IsOnNet() == false && IsOnRoot() == false && IsOnCocoon() == false
            && IsOnBee() == false)
        {
            return true;
        }
        return false;
    }
    protected override void RefreshGraphics()
    {
        // Sprite choice has a fixed priority: explosive first, then the snail shell, then the
        // rabbit idle clip, then the plain colour. Types outside the seven colours, such as
        // SuperLongTile, match no case and keep the previous sprite.
        if (IsExplosive())
        {
            switch (Type)
            {
                case ItemType.TileRed: MainSprite.SetSprite("explosive_red"); break;
                case ItemType.TileGreen: MainSprite.SetSprite("explosive_green"); break;
                case ItemType.TileBlue: MainSprite.SetSprite("explosive_blue"); break;
                case ItemType.TileYellow: MainSprite.SetSprite("explosive_yellow"); break;
                case ItemType.TilePurple: MainSprite.SetSprite("explosive_purple"); break;
                case ItemType.TileOrange: MainSprite.SetSprite("explosive_orange"); break;
                case ItemType.TileWhite: MainSprite.SetSprite("explosive_white"); break;
            }
        }
        else if (_isSnail == true)
        {
            switch (Type)
            {
                case ItemType.TileRed: SnailShellSprite.SetSprite("snail_red"); break;
                case ItemType.TileGreen: SnailShellSprite.SetSprite("snail_green"); break;
                case ItemType.TileBlue: SnailShellSprite.SetSprite("snail_blue"); break;
                case ItemType.TileYellow: SnailShellSprite.SetSprite("snail_yellow"); break;
                case ItemType.TilePurple: SnailShellSprite.SetSprite("snail_violet"); break;
                case ItemType.TileOrange: SnailShellSprite.SetSprite("snail_orange"); break;
                case ItemType.TileWhite: SnailShellSprite.SetSprite("snail_grey"); break;
            }
        }
		else if (_isRabbit == true)
		{
            switch (Type)
			{
				case ItemType.TileRed: RabbitAnimation.Play("RabbitRed_Idle"); break;
				case ItemType.TileGreen: RabbitAnimation.Play("RabbitGreen_Idle"); break;
				case ItemType.TileBlue: RabbitAnimation.Play("RabbitBlue_Idle"); break;
				case ItemType.TileYellow: RabbitAnimation.Play("RabbitYellow_Idle"); break;
				case ItemType.TilePurple: RabbitAnimation.Play("RabbitPurple_Idle"); break;
				case ItemType.TileOrange: RabbitAnimation.Play("RabbitOrange_Idle"); break;
				case ItemType.TileWhite: RabbitAnimation.Play("RabbitWhite_Idle"); break;
			}
		}
		else 
        {
            switch (Type)
            {
                case ItemType.TileRed: MainSprite.SetSprite("red"); break;
                case ItemType.TileGreen: MainSprite.SetSprite("green"); break;
                case ItemType.TileBlue: MainSprite.SetSprite("blue"); break;
                case ItemType.TileYellow: MainSprite.SetSprite("yellow"); break;
                case ItemType.TilePurple: MainSprite.SetSprite("purple"); break;
                case ItemType.TileOrange: MainSprite.SetSprite("orange"); break;
                case ItemType.TileWhite: MainSprite.SetSprite("white"); break;
            }
        }

        RefreshExplosiveText();

        // An explosive snail still shows the snail, because this block hides the main renderer
        // whatever sprite was set above.
        if (_isSnail == true)
        {
            SnailGraphics.SetActive(true);
			RabbitGraphics.SetActive(false);
            MainSprite.GetComponent<Renderer>().enabled = false;
        }
		else if (_isRabbit == true)
		{
			SnailGraphics.SetActive(false);
			RabbitGraphics.SetActive(true);
			MainSprite.GetComponent<Renderer>().enabled = false;
		}
		else
        {
            SnailGraphics.SetActive(false);
			RabbitGraphics.SetActive(false);
            MainSprite.GetComponent<Renderer>().enabled = true;
        }

        // Rotation is reset first, so a tile that was LongVertical does not keep the 90 degree
        // turn after its bonus changes.
        SpriteSuperIndicatior.transform.rotation = Quaternion.identity;
        switch (_superType)
        {
            case FigureType.Cross:
                SpriteSuperIndicatior.gameObject.SetActive(true);
                SpriteSuperIndicatior.Play("LightBoth");
                break;
            case FigureType.LongHorizontal:
                SpriteSuperIndicatior.gameObject.SetActive(true);
                SpriteSuperIndicatior.Play("LightHorizontal");
                break;
            case FigureType.LongVertical:
                SpriteSuperIndicatior.gameObject.SetActive(true);
                // The vertical bonus reuses the horizontal clip, turned 90 degrees about z.
                SpriteSuperIndicatior.Play("LightHorizontal");
                SpriteSuperIndicatior.transform.rotation = Quaternion.Euler(0, 0, 90);
                break;
            case FigureType.SuperLong:
                // SuperLong replaces the main sprite with the indicator clip. On a root the
                // indicator is hidden as well, which is why a root change is followed by a redraw.
                MainSprite.GetComponent<Renderer>().enabled = false;
                SpriteSuperIndicatior.Play("SuperLong");
                SpriteSuperIndicatior.gameObject.SetActive(true);
                if (IsOnRoot())
                {
                    SpriteSuperIndicatior.gameObject.SetActive(false);
                }
                break;
            case FigureType.Simple:
                SpriteSuperIndicatior.gameObject.SetActive(false);
                break;
        }

        // These run last, so a block at levels 1 to 5 hides the main sprite, upper layer and
        // indicator again after the code above enabled them.
        RefreshUpperBlockGraphics();
        RefreshUpperLockGraphics();
        RefreshLocustsGraphics();
        
    }

    protected override void ClearType()
    {
        base.ClearType();
        // The bonus is reset after the base clears the type, so a cleared tile shows no indicator
        // on its next redraw.
        _superType = FigureType.Simple;
    }
    
    public override bool IsCanSelect()
    {
        // Selection needs input unlocked and no covering state, which is the same set of checks as
        // IsCanDamageBackField.
        return MyFieldController.GetInputLockedState() == false 
            && IsUpperLocked() == false 
            && IsInUpperBlock() == false 
            && IsOnSpread() == false 
            && IsOnLocust() == false && IsOnBee() == false && IsOnNet() == false
            && IsOnRoot() == false
            && IsOnCocoon() == false;
    }
   
    public void ChangeSuperType(FigureType type)
    {
        _superType = type;
        // SuperLong plays its own sound and every other bonus shares one. The redraw makes the
        // indicator appear at once.
        if (type == FigureType.SuperLong)
		{
			SoundManager.PlaySound(SoundType.ButterflyCollected);
		}
		else
		{
			SoundManager.PlaySound(SoundType.LightingCollected);
		}
        RefreshGraphics();
    }
    
    public void CommitSuperLong()
    {
        // Converts the item type only for a SuperLong bonus. PerformDamage calls this when the
        // tile is hit as the center.
        if (_superType == FigureType.SuperLong)
        {
            Type = ItemType.SuperLongTile;
        }
    }
    
    public FigureType GetSuperType()
    {
        return _superType;
    }
    
    public void RefreshLocustsGraphics()
    {
		try
		{
			// Every redraw of any tile hides the graphics of all locusts in the controller's list.
			if (MyFieldController.GetLocusts().Count > 0)
			{
				foreach (Locust locust in MyFieldController.GetLocusts())
				{
					locust.HideLocustGraphics();
				}
			}
		}
		catch (System.NullReferenceException) 
		{
			// when win and locust was damaged
		}
    }

    public bool IsSimpleTile()
    {
        // Starts from IsSimpleExplosive and then excludes explosive, snail and rabbit tiles.
        // Example: an uncovered plain tile with no bonus and upper layer level 2 is simple, but
        // with level 1 it is not.
        bool isSimpleTile = IsSimpleExplosive();
        if (IsExplosive())
        {
            isSimpleTile = false;
        }

        if (IsTileSnail())
        {
            isSimpleTile = false;
        }
        
        if (IsTileRabbit())
        {
        	isSimpleTile = false;
        }

        return isSimpleTile;
    }

    public bool IsClearTile()
    {
        // Stricter than IsSimpleTile, because any upper layer level above zero also fails here.
        bool isClear = IsCanDamageBackField()
            && !IsExplosive()
            && !IsTileSnail()
            && !IsTileRabbit()
            && _upperLayerLevel <= 0 
            && GetSuperType() == FigureType.Simple;
        return isClear;
    }

    public bool IsWithRedBug()
    {
        // Upper layer level 2; IsWithWorm checks level 1.
        return _upperLayerLevel == 2;
    }

    public bool IsWithWorm()
    {
        return _upperLayerLevel == 1;
    }
    
    public bool IsSimpleExplosive()
    {
        bool isSimpleTile = true;
        // Explosiveness is not checked here, so an uncovered explosive tile with no bonus returns
        // true. Only upper layer level 1 fails, and level 2 passes.
        if (IsCanDamageBackField() == false)
        {
            isSimpleTile = false;
        }
        if (_upperLayerLevel == 1)
        {
            isSimpleTile = false;
        }
        if (GetSuperType() != FigureType.Simple)
        {
            isSimpleTile = false;
        }
        return isSimpleTile;
    }
    public IEnumerator PlayDeliveryAnimation()
    {
        // The main mesh is hidden for 0.1 s while bubbles in the finish colour appear. The tile
        // then returns with a Cross bonus before the ring plays.
        MainGraphicsTransform.gameObject.GetComponent<MeshRenderer>().enabled = false;
        SpriteDeliveryIndicatior.gameObject.SetActive(true);
        
        MyFieldController.ParticlesController.EmmitBuubles(Coords, SpriteDeliveryFinishColor);
        yield return new WaitForSeconds(0.1f);

        MainGraphicsTransform.gameObject.GetComponent<MeshRenderer>().enabled = true;
        ChangeSuperType(FigureType.Cross);
        yield return new WaitForSeconds(0.1f);

        SpriteDeliveryIndicatior.PlayFrom(0);
        var k = 0f;
        SoundManager.PlaySound(SoundType.Explosion);
        // Each pass resets the ring to unit scale and multiplies it by 1 + i * 4, while k moves
        // the colour from start to finish. At i = 0.5 the ring is 3x with k = 0; at i = 0.1 it is
        // 1.4x with k = 0.8. The ring therefore shrinks as it changes colour.
        for (float i = 0.5f; i > 0; i -= 0.1f)
        {
            SpriteDeliveryIndicatior.gameObject.GetComponent<tk2dSprite>().color = Color.Lerp(SpriteDeliveryStartColor, SpriteDeliveryFinishColor, k);
            SpriteDeliveryIndicatior.gameObject.transform.localScale = new Vector3(1, 1, 1);
            SpriteDeliveryIndicatior.gameObject.transform.localScale *= 1 + i * 4;
            k += 0.2f;
            yield return new WaitForSeconds(0.1f);
        }

        SpriteDeliveryIndicatior.gameObject.SetActive(false);
    }
  
    IEnumerator PerformDamage(bool asCenter)
    {
        bool destroy = false;
   
        // A cocoon absorbs the whole hit. It is removed once, then the coroutine waits, reports
        // with destroy false and stops before any lightning or tile damage.
        if (IsOnCocoon())
        {
            if (_canDamage)
            {
                _canDamage = false;
                DamageCocoon();
            }
            yield return new WaitForSeconds(0.1f);
            _canDamage = true;
            _currentDestroyer.OnSingleTileDamaged(this, false);
            yield break;
        }
        
        // The bonus fires only on a normal hit of an uncovered tile, never on a center hit. The
        // main sprite and indicator are hidden first, and the 0.5 s wait holds the report until
        // the lightning has played.
        if (IsCanDamageBackField() && asCenter == false)
        {
            bool superEffect = false;
            SpriteSuperIndicatior.gameObject.SetActive(false);
            this.MainSprite.GetComponent<Renderer>().enabled = false;
            int[] countToSides = MyFieldController.GetTilesToSidesWithUnbreakable(this.Coords);
            switch (_superType)
            {
                case FigureType.Cross:
                    MyFieldController.ParticlesController.EmmitLigtning(this.Coords, 
                    LightType.Cross, countToSides);
                    superEffect = true;
                    break;
                case FigureType.LongHorizontal:
                    MyFieldController.ParticlesController.EmmitLigtning(this.Coords, 
                    LightType.Horizontal,
                    countToSides);
                    superEffect = true;
                    break;
                case FigureType.LongVertical:
                    MyFieldController.ParticlesController.EmmitLigtning(this.Coords, 
                    LightType.Vertical,
                    countToSides);
                    superEffect = true;
                    break;
            }

            if (superEffect)
            {
				SoundManager.PlaySound(SoundType.Explosion);
                yield return new WaitForSeconds(0.5f);
            }
        }
        
        // A hit removes only the outermost state, in the order root, spread, upper block, upper
        // lock, net, then the tile itself. A tile with both spread and a block loses only the
        // spread on this hit.
        if (_canDamage)
        {
            _canDamage = false;
            // Bubbles are skipped when a net covers the tile.
            if(IsOnNet() ==false)
            MyFieldController.ParticlesController.EmmitBuubles(Coords, Color.white);
            
            if (IsOnRoot())
            {
                // The redraw is needed because the root level decides whether a SuperLong
                // indicator is shown.
                DecreaseRootLevel();
                RefreshGraphics();
            }
            else if (IsOnSpread())
            {
				SoundManager.PlaySound(SoundType.Sand);
                SetSpreadState(false);
                MyFieldController.SpreadDamaged();
                MyFieldController.ParticlesController.EmmitSpread(Coords);
            }
            else if (IsInUpperBlock())
            {
                DecreaseUpperBlockState();
				SoundManager.PlaySound(SoundType.Crate);
            }
            else if (IsUpperLocked())
            {
				SoundManager.PlaySound(SoundType.Metal);
                DamageUpperLock();
            }
            else if (IsOnNet())
            {
                SetNetState(false);
                MyFieldController.NetDamaged();
               
            }
            else
            {
				if (IsExplosive())
				{
					SoundManager.PlaySound(SoundType.Bug);
				}
                // A center hit reports the tile but does not set _destroyReported and leaves
                // destroy false. The tile stays, with its explosive count and upper layer cleared.
                if (asCenter)
                {
                    if (_destroyReported == false)
                    {
                        // Snails and rabbits report their own destruction and lose that state.
                        // Only a tile with no bonus adds to TilesDestroyedInTurn, but bonus tiles
                        // still report damage.
                        if (_isSnail == true)
                        {
                            _isSnail = false;
                            MyFieldController.TaskController.ReportSnailDestroyed(this);
                        }
                        else if (_isRabbit == true)
						{
							_isRabbit = false;
                            if (rabbitTaskCounting) {
                                MyFieldController.TaskController.ReportRabbitDestroyed(this);
                            }
						}
						else
                        {
                            if (_superType == FigureType.Simple)
                            {
                                MyFieldController.TilesDestroyedInTurn += 1;
                            }
                            MyFieldController.TaskController.ReportTileDamaged(this, false);
                        }
                    }
                    if (_superType == FigureType.SuperLong && Type != ItemType.SuperLongTile)
                    {
                        CommitSuperLong();
                    }
                    ClearExplosive();
                    this.SetUpperLayerState(0);
                }
                else
                {
                    if (_destroyReported == false)
                    {
                        if (_isSnail == true)
                        {
                            _isSnail = false;
                            MyFieldController.TaskController.ReportSnailDestroyed(this);
                        }
                        else if (_isRabbit == true)
						{
							_isRabbit = false;
                            if (rabbitTaskCounting) {
                                MyFieldController.TaskController.ReportRabbitDestroyed(this);
                            }
						}
						else
                        {
                            if (_superType == FigureType.Simple)
                            {
                                MyFieldController.TilesDestroyedInTurn += 1;
                            }
                            MyFieldController.TaskController.ReportTileDamaged(this, false);
                        }
                    
                        // Marking the report here stops a later hit on the same tile from
                        // reporting it twice.
                        _destroyReported = true;
                    }

                    ClearExplosive();
					MainSprite.GetComponent<Renderer>().enabled = false;
                    // destroy true tells the destroyer to remove the tile once the wait below
                    // ends.
                    destroy = true;
                    this.SetUpperLayerState(0);
                }
            }
        }
        
        // _canDamage is reset only after this delay, and the destroyer is told last. destroy is
        // true only from the plain-tile branch of a normal hit.
        yield return new WaitForSeconds(0.1f);
        _canDamage = true;
        _currentDestroyer.OnSingleTileDamaged(this, destroy);
    }

    IEnumerator PerformNearDamage()
    {
        // Unlike PerformDamage, this leaves an upper lock, net, locust, bee and the tile itself
        // untouched. The longer 0.3 s wait comes before a report with destroy false.
        if (_canDamage)
        {
            _canDamage = false;

            if (IsOnRoot())
            {
                DecreaseRootLevel();
                RefreshGraphics();
            }
            else if (IsOnSpread())
            {
                SetSpreadState(false);
                MyFieldController.SpreadDamaged();
                MyFieldController.ParticlesController.EmmitSpread(Coords);
				SoundManager.PlaySound(SoundType.Sand);
            }
            else if (IsInUpperBlock())
            {
                DecreaseUpperBlockState();
				SoundManager.PlaySound(SoundType.Crate);
            }
            else if (IsOnCocoon())
            {
                DamageCocoon();
            }
        }

        yield return new WaitForSeconds(0.3f);
        _canDamage = true;
        _currentDestroyer.OnSingleTileDamaged(this, false);
    }

    /// <summary>
    /// Any positive level counts; 0 means no upper layer.
    /// </summary>
    public bool IsHaveUpperLayer()
    {
        return _upperLayerLevel > 0;
    }
    
    public int GetUpperLayerLevel()
    {
        return _upperLayerLevel;
    }
    
    void RefreshUpperLayerGraphics()
    {
        // Levels 1 and 2 pick different sprites on the same UpperLayer object, and any other value
        // hides it.
        if (_upperLayerLevel == 1)
        {
            UpperLayer.SetActive(true);
            UpperLayer.GetComponent<tk2dSprite>().SetSprite("upper_layer");
        }
        else if (_upperLayerLevel == 2)
        {
            UpperLayer.SetActive(true);
            UpperLayer.GetComponent<tk2dSprite>().SetSprite("worm_2");
        }
        else
        {
            UpperLayer.SetActive(false);
        }
    }

    public void SetUpperLayerState(int UpperLayerLevel)
    {
        // There is no range check; values other than 1 and 2 simply hide the layer.
        _upperLayerLevel = UpperLayerLevel;
        RefreshUpperLayerGraphics();
       
    }
    public void DamageCocoon()
    {
        SetCocoonState(false);
    }
    public void SetCocoonState(bool enabled) {
        // Enabling saves the type and bonus and masks the tile as a TileRed with no bonus, so
        // anything reading Type sees TileRed. Disabling restores the saved values and spawns the
        // death effect offset 15 units along negative z. Restoring relies on an earlier enable,
        // since otherwise it writes back whatever the preserve fields hold.
        if (enabled)
        {
            _preserveCocoonFigureType = _superType;
            _preserveCocoonType = Type;
            Type = ItemType.TileRed;
            _superType = FigureType.Simple;
        }
        else
        {
            Type = _preserveCocoonType;
            _superType = _preserveCocoonFigureType;
            Instantiate(CocoonDeathAnimation, new Vector3(transform.position.x, transform.position.y, transform.position.z - 15 ), Quaternion.identity);
        }
        _isOnCocoon = enabled;
        RefreshCocoonGraphics();
    }
    private void RefreshCocoonGraphics()
    {
        // Showing the cocoon hides the tile sprite, upper layer, lock and any snail. Hiding it
        // re-enables them and runs RefreshGraphics, then turns the main sprite off again for a
        // snail.
        if (_isOnCocoon) {
            SpriteSuperIndicatior.gameObject.SetActive(false);
            CocoonGraphics.gameObject.SetActive(true);
            MainSprite.GetComponent<Renderer>().enabled = false;
            UpperLayer.GetComponent<Renderer>().enabled = false;
            UpperLockAnimator.GetComponent<Renderer>().enabled = false;
            if (_isSnail)
            {
                SnailGraphics.SetActive(false);
            }
        } else {
            CocoonGraphics.gameObject.SetActive(false);
            MainSprite.GetComponent<Renderer>().enabled = true;
            UpperLayer.GetComponent<Renderer>().enabled = true;
            UpperLockAnimator.GetComponent<Renderer>().enabled = true;
            RefreshGraphics();
            if (_isSnail)
            {
                SnailGraphics.SetActive(true);
                MainSprite.GetComponent<Renderer>().enabled = false;
            }
        }
    }

    public bool IsOnCocoon()
    {
        return _isOnCocoon;
    }

    public bool IsUpperLocked()
    {
        return _upperLockLevel > 0;
    }
    
    public void DamageUpperLock()
    {
        // Each hit lowers the lock by one and plays the clip for the level just left: 2 to 1 plays
        // Break2, and 1 to 0 plays Break1. The completed handler then redraws, and at level 0
        // RefreshUpperLockGraphics hides the lock.
        _upperLockLevel--;
        if (_upperLockLevel < 0)
        {
            return;
        }

        if (_upperLockLevel == 0)
        {
            UpperLockAnimator.Play("UpperLock_Break1");
        }
        else if (_upperLockLevel == 1)
        {
            UpperLockAnimator.Play("UpperLock_Break2");
        }
        else
        {
            Debug.Log("cannot play animation for upper level: " + _upperLockLevel);
        }
    }

    public int GetUpperLockState()
    {
        return _upperLockLevel;
    }
    
    public void SetUpperLockState(int level)
    {
        _upperLockLevel = level;
        RefreshUpperLockGraphics();
    }

    void RefreshUpperLockGraphics()
    {
        // A static level holds the first frame of that level's clip through StopAndResetFrame, and
        // level 0 hides the lock.
        if (_upperLockLevel == 0)
        {
            UpperLockAnimator.gameObject.SetActive(false);
        }
        else
        {
            UpperLockAnimator.gameObject.SetActive(true);
            if (_upperLockLevel == 1)
            {
                UpperLockAnimator.Play("UpperLock_Break1");
                UpperLockAnimator.StopAndResetFrame();
            }
            else if (_upperLockLevel == 2)
            {
                UpperLockAnimator.Play("UpperLock_Break2");
                UpperLockAnimator.StopAndResetFrame();
            }
            else
            {
                Debug.Log("cannot state for upper level: " + _upperLockLevel);
            }
        }
    }
    
    void OnUpperLock_AnimationCompleted(tk2dSpriteAnimator arg1, tk2dSpriteAnimationClip arg2)
    {
        RefreshGraphics();
    }
    
    void RefreshUpperBlockGraphics()
    {
        // Levels 1 to 5 each hold the first frame of their break clip and hide the tile, upper
        // layer, indicator and any snail or rabbit. Level 0 restores them, but keeps the main
        // sprite off for SuperLong, snail or rabbit and leaves the indicator off for Simple.
        if (_upperBlockLevel == 1)
        {
            UpperBlockAnimator.gameObject.SetActive(true);
            UpperBlockAnimator.Play("UpperBlock_Break1");
            UpperBlockAnimator.StopAndResetFrame();
            MainSprite.GetComponent<Renderer>().enabled = false;
            UpperLayer.GetComponent<Renderer>().enabled = false;
            SpriteSuperIndicatior.GetComponent<Renderer>().enabled = false;
            if (_isSnail)
            {
                SnailGraphics.SetActive(false);
            }
			else if (_isRabbit)
			{
				RabbitGraphics.SetActive(false);
			}
        }
        else if (_upperBlockLevel == 2)
        {
            UpperBlockAnimator.gameObject.SetActive(true);
            UpperBlockAnimator.Play("UpperBlock_Break2");
            UpperBlockAnimator.StopAndResetFrame();
            MainSprite.GetComponent<Renderer>().enabled = false;
            UpperLayer.GetComponent<Renderer>().enabled = false;
            SpriteSuperIndicatior.GetComponent<Renderer>().enabled = false;
            if (_isSnail)
            {
                SnailGraphics.SetActive(false);
            }
			else if (_isRabbit)
			{
				RabbitGraphics.SetActive(false);
			}
        }
        else if (_upperBlockLevel == 3)
        {
            UpperBlockAnimator.gameObject.SetActive(true);
            UpperBlockAnimator.Play("UpperBlock_Break3");
            UpperBlockAnimator.StopAndResetFrame();
            MainSprite.GetComponent<Renderer>().enabled = false;
            UpperLayer.GetComponent<Renderer>().enabled = false;
            SpriteSuperIndicatior.GetComponent<Renderer>().enabled = false;
            if (_isSnail)
            {
                SnailGraphics.SetActive(false);
            }
			else if (_isRabbit)
			{
				RabbitGraphics.SetActive(false);
			}
        }
        else if (_upperBlockLevel == 4)
        {
            UpperBlockAnimator.gameObject.SetActive(true);
            UpperBlockAnimator.Play("UpperBlock_Break4");
            UpperBlockAnimator.StopAndResetFrame();
            MainSprite.GetComponent<Renderer>().enabled = false;
            UpperLayer.GetComponent<Renderer>().enabled = false;
            SpriteSuperIndicatior.GetComponent<Renderer>().enabled = false;
            if (_isSnail)
            {
                SnailGraphics.SetActive(false);
            }
			else if (_isRabbit)
			{
				RabbitGraphics.SetActive(false);
			}
        }
        else if (_upperBlockLevel == 5)
        {
            UpperBlockAnimator.gameObject.SetActive(true);
            UpperBlockAnimator.Play("UpperBlock_Break5");
            UpperBlockAnimator.StopAndResetFrame();
            MainSprite.GetComponent<Renderer>().enabled = false;
            UpperLayer.GetComponent<Renderer>().enabled = false;
            SpriteSuperIndicatior.GetComponent<Renderer>().enabled = false;
            if (_isSnail)
            {
                SnailGraphics.SetActive(false);
            }
			else if (_isRabbit == true)
			{
				RabbitGraphics.SetActive(false);
			}
        }
        else
        {
            UpperBlockAnimator.gameObject.SetActive(false);
            if (_superType != FigureType.SuperLong)
            {
                MainSprite.GetComponent<Renderer>().enabled = true;
            }
            UpperLayer.GetComponent<Renderer>().enabled = true;
            if (_superType != FigureType.Simple)
            {
                SpriteSuperIndicatior.GetComponent<Renderer>().enabled = true;
            }
            if (_isSnail == true)
            {
                SnailGraphics.SetActive(true);
				RabbitGraphics.SetActive(false);
                MainSprite.GetComponent<Renderer>().enabled = false;
            }
			else if (_isRabbit == true)
			{
				SnailGraphics.SetActive(false);
				RabbitGraphics.SetActive(true);
				MainSprite.GetComponent<Renderer>().enabled = false;
			}
        }
    }

    public void SetUpperBlockState(int level)
    {
        _upperBlockLevel = level;
        RefreshUpperBlockGraphics();
    }
    
    public int GetUpperBlockState()
    {
        return _upperBlockLevel;
    }
    
    public void DecreaseUpperBlockState()
    {
        // Works like the lock: the clip of the level just left plays, for example 3 to 2 plays
        // Break3, and the completed handler redraws. A drop below zero is clamped back to 0 with
        // no animation.
        _upperBlockLevel--;
        if (_upperBlockLevel < 0)
        {
            _upperBlockLevel = 0;
            return;
        }

        if (_upperBlockLevel == 0)
        {
            UpperBlockAnimator.Play("UpperBlock_Break1");
        }
        else if (_upperBlockLevel == 1)
        {
            UpperBlockAnimator.Play("UpperBlock_Break2");
        }
        else if (_upperBlockLevel == 2)
        {
            UpperBlockAnimator.Play("UpperBlock_Break3");
        }
        else if (_upperBlockLevel == 3)
        {
            UpperBlockAnimator.Play("UpperBlock_Break4");
        }
        else if (_upperBlockLevel == 4)
        {
            UpperBlockAnimator.Play("UpperBlock_Break5");
        }
        else
        {
            Debug.Log("cannot play animation for upper block level: " + _upperBlockLevel);
        }
    }

    public bool IsInUpperBlock()
    {
        return _upperBlockLevel > 0;
    }
    
    void OnUpperBlock_AnimationCompleted(tk2dSpriteAnimator arg1, tk2dSpriteAnimationClip arg2)
    {
        RefreshGraphics();
    }
    
    public bool IsOnSpread()
    {
        return _isOnSpread;
    }

    public bool CanBeTargetForSpread(Data.Seasons.SpreadInfo spreadInfo)
    {
        // Any covering state rules out spread. After that, an inactive spreadInfo allows every
        // remaining tile, while an active one either rejects all bonus tiles or checks each bonus
        // kind against superTiles. Example: active, super tiles available, Horizontal false and a
        // LongHorizontal tile gives false; a Simple tile passes.
        if (IsOnSpread() ||
            IsInUpperBlock() ||
            IsUpperLocked() ||
            IsOnLocust() ||
            IsOnNet() ||
            IsOnCocoon() ||
            IsOnBee() ||
            IsOnRoot())
        {
            return false;
        }

        if (!spreadInfo.active)
        {
            return true;
        }

        if (!spreadInfo.isSuperTileAvailable && _superType != FigureType.Simple)
        {
            return false;
        }

        if (spreadInfo.isSuperTileAvailable)
        {
            if (!spreadInfo.superTiles[Data.Seasons.SuperTileType.Horizontal] && _superType == FigureType.LongHorizontal)
            {
                return false;
            }
            if (!spreadInfo.superTiles[Data.Seasons.SuperTileType.Vertical] && _superType == FigureType.LongVertical)
            {
                return false;
            }
            if (!spreadInfo.superTiles[Data.Seasons.SuperTileType.Cross] && _superType == FigureType.Cross)
            {
                return false;
            }
            if (!spreadInfo.superTiles[Data.Seasons.SuperTileType.Super] && _superType == FigureType.SuperLong)
            {
                return false;
            }
        }

        return true;
    }
    
    public void SetSpreadState(bool enabled)
    {
        _isOnSpread = enabled;
        RefreshSpreadGraphics();
    }

    void RefreshSpreadGraphics()
    {
        if (_isOnSpread)
        {
            SpreadGraphics.SetActive(true);
        }
        else
        {
            SpreadGraphics.SetActive(false);
        }
    }
    
    public void SetExplosiveState(int explosiveSteps)
    {
        // Any value above 0 makes the tile explosive; 0 or a negative value draws it as normal.
        _explosiveSteps = explosiveSteps;
        RefreshGraphics();
    }
    
    public void ClearExplosive()
    {
        // -1 marks the tile as not explosive, and RefreshGraphics then hides the countdown text.
        _explosiveSteps = -1;
        RefreshGraphics();
    }
    
    public int GetExplosiveSteps()
    {
        return _explosiveSteps;
    }
    
    public bool IsExplosive()
    {
        return _explosiveSteps > 0;
    }
    public bool DecreaseExplosive()
    {
        // Returns true once the count reaches 0 or below. On that step the text is hidden and
        // IsDelayedExplosive is set, but the graphics are not redrawn, so the explosive sprite
        // stays until the next RefreshGraphics.
        _explosiveSteps--;

        if (_explosiveSteps > 0)
        {
            RefreshGraphics();
            return false;
        }
        else
        {
            IsDelayedExplosive = true;
            ExplosiveTextMesh.gameObject.SetActive(false);
            return true;
        }
    }
    public void IncreaseExplosive()
    {

        ExplosiveTextMesh.gameObject.SetActive(true);
        // Adds five steps: a countdown at 2 becomes 7, and a tile at -1 becomes 4.
        _explosiveSteps += 5;
        IsDelayedExplosive = false;
        RefreshGraphics();
    }

    public void RefreshExplosiveText()
    {
        if (IsExplosive())
        {

            ExplosiveTextMesh.gameObject.SetActive(true);
            ExplosiveTextMesh.text = _explosiveSteps.ToString();
        }
        else
        {
            ExplosiveTextMesh.gameObject.SetActive(false);
        }
    }

    public bool IsOnLocust()
    {
        return _isOnLocust;
    }
    
    public void SetLocusState(bool isOnLocust)
    {
        // Clearing a locust emits grey bubbles; setting one emits nothing and redraws nothing.
        if (isOnLocust == false)
        {
            MyFieldController.ParticlesController.EmmitBuubles(Coords, Color.grey);
        }
        _isOnLocust = isOnLocust;
    }
    
    public bool IsOnBee()
    {
        return _isOnBee;
    }
    
    public bool CanBeTargetForBee(Data.Seasons.BeeInfo beeInfo)
    {
        if (IsOnBee() ||
            IsInUpperBlock() ||
            IsUpperLocked() ||
            IsOnSpread() ||
            IsOnLocust() ||
            IsOnNet() ||
            IsOnRoot() ||
            IsOnCocoon())
        {
            return false;
        }

        // Bonus tiles are refused only when beeInfo is active and disallows super tiles, so an
        // inactive info accepts any uncovered tile.
        if (beeInfo.active && (beeInfo.isSuperTileAvailable == false) && GetSuperType() != FigureType.Simple)
        {
            return false;
        }

        return true;
    }
    
    public bool CanBeeFlyAway()
    {
        // Only these five coverings keep a bee from leaving; a locust, a root or the bee itself do
        // not.
        if (IsInUpperBlock() ||
            IsUpperLocked() ||
            IsOnSpread() ||
            IsOnNet() ||
            IsOnCocoon())
        {
            return false;
        }
        return true;
    }
    
    public void SetBeeState(bool isOnBee)
    {
        if (isOnBee == false)
        {
            MyFieldController.ParticlesController.EmmitBuubles(Coords, Color.grey);
        }
        _isOnBee = isOnBee;
    }
    
    public bool IsOnNet()
    {
        return _isOnNet;
    }
    
    public void SetNetState(bool enabled, bool animated = false)
    {
        _isOnNet = enabled;
        RefreshNetGraphics();

        // The NetAwake trigger fires only when a net is added with animated true. Removing the net
        // only hides NetGraphics.
        if (enabled && animated)
        {
            NetGraphics.GetComponent<Animator>().SetTrigger("NetAwake");
        }
    }
    
    public bool CanBeTargetForNet()
    {
        if (IsOnNet() ||
            IsInUpperBlock() ||
            IsUpperLocked() ||
            IsOnSpread() ||
            IsOnRoot() ||
            IsOnCocoon())
        {
            return false;
        }
        return true;
    }
    
    public bool CanBeSourceForNet()
    {
        // A net can spread from this tile only when it is the only covering among these checks;
        // locust and bee are not tested here.
        if (IsOnNet() &&
            IsInUpperBlock() == false &&
            IsUpperLocked() == false &&
            IsOnSpread() == false &&
            IsOnRoot() == false &&
            IsOnCocoon() == false) {
            return true;
        }
        return false;
    }

    void RefreshNetGraphics()
    {
        if (_isOnNet)
        {
            NetGraphics.SetActive(true);
        }
        else
        {
            NetGraphics.SetActive(false);
        }
    }
    
    public bool IsTileSnail()
    {
        return _isSnail == true;
    }

    public void SetSnailState(bool enabled)
    {
        // The redraw switches at once between SnailGraphics and the main sprite.
        _isSnail = enabled;
        RefreshGraphics();
    }

    public IEnumerator SnailMoveAnimation()
    {
        if (_isSnail)
        {
            var frames = 30;
            // Starting from unit scale, the first loop runs 16 frames (30 down to 15) and ends at
            // x 0.6, y 1.4. The second runs 15 frames back to about 0.975 and 1.025, and the final
            // set restores exactly 1. The null checks stop the squash if the snail graphics are
            // destroyed partway through.
            while (frames >= 15)
            {
                if (SnailGraphics == null)
                    break;
                SnailGraphics.transform.localScale = new Vector3(SnailGraphics.transform.localScale.x - 0.025f, SnailGraphics.transform.localScale.y + 0.025f, 1);
                frames -= 1;
                yield return new WaitForEndOfFrame();
            }
            while (frames >= 0)
            {
                if (SnailGraphics == null)
                    break;
                SnailGraphics.transform.localScale = new Vector3(SnailGraphics.transform.localScale.x + 0.025f, SnailGraphics.transform.localScale.y - 0.025f, 1);
                frames -= 1;
                yield return new WaitForEndOfFrame();
            }
            if (SnailGraphics != null)
            {
                SnailGraphics.transform.localScale = new Vector3(1, 1, 1);
            }
        }
        yield return null;
    }
    public override bool IsCanDamageSubstrateField()
    {
        // Substrate damage follows the same covering gate as back-field damage.
        return IsCanDamageBackField();
    }

	public bool IsTileRabbit()
	{
		return _isRabbit;
	}
    public bool IsRabbitBlockerTile() {
        // True when any covering state is on the tile.
        return IsInUpperBlock() || IsOnCocoon() ||IsUpperLocked() || IsOnRoot() || IsOnNet() || IsOnLocust() || IsOnBee() || IsOnSpread();
    }

	public void SetRabbitState(bool enabled)
	{
		_isRabbit = enabled;
        // Enabling turns task counting back on, so a rabbit placed where counting was switched off
        // is reported again.
        if (enabled) {
            rabbitTaskCounting = true;
        }
		RefreshGraphics();
	}
	
	public void RabbitJumpAnimation()
	{
		// The jump clip is picked by colour like the idle clip in RefreshGraphics, and other types
		// play nothing.
		switch (Type)
		{
		    case ItemType.TileRed: RabbitAnimation.Play("RabbitRed_Jump"); break;
			case ItemType.TileGreen: RabbitAnimation.Play("RabbitGreen_Jump"); break;
			case ItemType.TileBlue: RabbitAnimation.Play("RabbitBlue_Jump"); break;
			case ItemType.TileYellow: RabbitAnimation.Play("RabbitYellow_Jump"); break;
			case ItemType.TilePurple: RabbitAnimation.Play("RabbitPurple_Jump"); break;
			case ItemType.TileOrange:  RabbitAnimation.Play("RabbitOrange_Jump"); break;
			case ItemType.TileWhite: RabbitAnimation.Play("RabbitWhite_Jump"); break;
		}
	}

    public static ItemType ColorToTileType(ColorType color)
    {
        // Throws for any colour that has no matching tile type.
        switch (color)
        {
            case ColorType.Red: return ItemType.TileRed;
            case ColorType.Green: return ItemType.TileGreen;
            case ColorType.Blue: return ItemType.TileBlue;
            case ColorType.Orange: return ItemType.TileOrange;
            case ColorType.Purple: return ItemType.TilePurple;
            case ColorType.White: return ItemType.TileWhite;
            case ColorType.Yellow: return ItemType.TileYellow;
            default: throw new System.ArgumentOutOfRangeException("color", color, null);
        }
    }

    public static ColorType? TileTypeToColor(ItemType itemType)
    {
        // Returns null for non-colour types such as SuperLongTile, so callers must handle a
        // missing colour.
        switch (itemType)
        {
            case ItemType.TileRed: return ColorType.Red;
            case ItemType.TileGreen: return ColorType.Green;
            case ItemType.TileBlue: return ColorType.Blue;
            case ItemType.TileYellow: return ColorType.Yellow;
            case ItemType.TilePurple: return ColorType.Purple;
            case ItemType.TileOrange: return ColorType.Orange;
            case ItemType.TileWhite: return ColorType.White;
            default: return null;
        }
    }
}
