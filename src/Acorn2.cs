/*
 * Holds a field item under stackable coverings (net, root, sand spread, crate block, metal lock,
 * locust, cocoon, bee) and breaks it once none remain. Damage, DamageAsNearItem and DamageAsCenter
 * all call _DamageActions, so direct, neighbouring and central hits behave alike. Each hit removes
 * one covering or, on a bare item, starts the "Acorn_Break" clip. When that clip completes,
 * OnHideAnimEnds reports the item to the task controller, destroys it, clears its cell and reports
 * to the TilesDestroyer kept from the hit. Covering levels live in private fields redrawn by their
 * setters, and RefreshGraphics redraws crate, lock and locusts after clips finish.
 */
using System;
using System.Collections;
using UnityEngine;

public class Acorn2 : SelectableItem, ISpreadable, IBeeAvailable, INetInteractable
{
	[SerializeField]
	private tk2dSpriteAnimator _anim;

	/// <summary>
	/// Destroyer saved when the break clip starts; OnHideAnimEnds uses it to clear this cell and
	/// report the damage later.
	/// </summary>
	private TilesDestroyer _destroyer;

	/// <summary>
	/// Guards the break path so a second hit during the clip only reports the tile.
	/// </summary>
	private bool _hitDetected;

	//WORK WITH NET HERE
	private bool _isOnNet;
	public GameObject NetGraphics;

	public tk2dSpriteAnimator UpperLockAnimator;
	public tk2dSpriteAnimator UpperBlockAnimator;
	public GameObject SpreadGraphics;
	public tk2dSprite CocoonGraphics;
	private bool _isOnCocoon;
	/// <summary>
	/// Holds the real Type while a cocoon has replaced it with TileRed.
	/// </summary>
	public ItemType _preserveCocoonType;

	public GameObject CocoonDeathAnimation;

	/// <summary>
	/// False for 0.1 seconds after a root hit; damage calls in that window only redraw and return.
	/// </summary>
	private bool _canDamage = true;

	/// <summary>
	/// Lock level: 0 means no lock, and levels 1 and 2 have drawn states.
	/// </summary>
	private int _upperLockLevel;
	/// <summary>
	/// Crate level: 0 means no crate, and levels 1 to 5 have drawn states that hide the main
	/// sprite.
	/// </summary>
	private int _upperBlockLevel;
	private bool _isOnSpread;
	private bool _isOnLocust;
	private bool _isOnBee;

	private void Awake()
	{
		// Removed again in OnDestroy; a finished lock or crate clip triggers RefreshGraphics,
		// which hides that layer once its level is 0.
		UpperLockAnimator.AnimationCompleted += OnUpperLock_AnimationCompleted;
		UpperBlockAnimator.AnimationCompleted += OnUpperBlock_AnimationCompleted;
	}

	private void OnDestroy()
	{
		UpperLockAnimator.AnimationCompleted -= OnUpperLock_AnimationCompleted;
		UpperBlockAnimator.AnimationCompleted -= OnUpperBlock_AnimationCompleted;
	}

	private void _PlayDestroyAnimation()
	{
		// Subscribed before the clip starts, and OnHideAnimEnds removes the subscription;
		// PlayFrom(0) restarts the clip at its first frame.
		_anim.AnimationCompleted += OnHideAnimEnds;
		_anim.Play("Acorn_Break");
		_anim.PlayFrom(0);
	}

	public override bool IsCanSelect()
	{
		// Blocked by any one of eight coverings; UnderBlockade is the negation.
		return !(IsOnNet() || IsOnRoot() || IsOnSpread() || IsInUpperBlock() || IsUpperLocked() || IsOnLocust() || IsOnCocoon() || IsOnBee());
	}

	public override bool IsCanDamageBackField()
	{
		// A covered item does not let damage through to the back field.
		return !(IsOnSpread() || IsInUpperBlock() || IsUpperLocked() || IsOnLocust() || IsOnNet() || IsOnRoot() || IsOnCocoon() || IsOnBee());
	}

	public override bool IsCanDamageSubstrateField()
	{
		// Always false: damage never reaches the substrate field under this item.
		return false;
	}

	/// <summary>
	/// The order of checks is cocoon, locust or bee, net, lock, root, sand, crate. The cocoon, and
	/// from the net onward each covering found, ends the hit after one layer is removed.
	/// </summary>
	private void _DamageActions(TilesDestroyer destroyer)
	{
		// While the root cooldown runs, a hit only redraws and sends no report.
		if (!_canDamage)
		{
			RefreshGraphics();
			return;
		}

		if (IsOnCocoon())
		{
			DamageCocoon();
			destroyer.OnSingleTileDamaged(this, false);	
			return;
		}

		// If no locust or bee is found at Coords, the hit falls through to the net and later
		// checks.
		if (IsOnLocust() && !Locust.IsBlockedBy(this))
		{
			Locust locust = MyFieldController.GetLocust(Coords);
			if (locust != null)
			{
				locust.Damage(destroyer);
				return;
			}
		}
		else if (IsOnBee() && !Bee.IsBlockedBy(this))
		{
			Bee bee = MyFieldController.GetBee(Coords);
			if (bee != null)
			{
				bee.Damage(destroyer);
				return;
			}
		}

		if (IsOnNet())
		{
			SetNetState(false);
			destroyer.OnSingleTileDamaged(this, false);			
			return;
		}

		if (IsUpperLocked())
		{
			SoundManager.PlaySound(SoundType.Metal);
			DamageUpperLock();
			destroyer.OnSingleTileDamaged(this, false);
			return;
		}

		// Cooldown before DecreaseRootLevel: hits within 0.1 seconds of each other remove one root
		// level in total.
		if (IsOnRoot())
		{
			_canDamage = false;
			StartCoroutine(DamageCooldown());
			DecreaseRootLevel();
			destroyer.OnSingleTileDamaged(this, false);
			return;
		}

		
		if (IsOnSpread())
		{
			SoundManager.PlaySound(SoundType.Sand);
			SetSpreadState(false);
			MyFieldController.SpreadDamaged();
			MyFieldController.ParticlesController.EmmitSpread(Coords);
			destroyer.OnSingleTileDamaged(this, false);
			return;
		}
		
		if (IsInUpperBlock())
		{
			DecreaseUpperBlockState();
			SoundManager.PlaySound(SoundType.Crate);
			destroyer.OnSingleTileDamaged(this, false);
			return;
		}
		
		// Reached with no covering handled; any hit type breaks a bare item, and _hitDetected
		// keeps the clip from starting twice.
		if (IsCanSelect() && !_hitDetected)
		{
			_hitDetected = true;
			_destroyer = destroyer;
			_PlayDestroyAnimation();
		}
		else
		{
			destroyer.OnSingleTileDamaged(this, false);	
		}
		
		// Only the break path and the plain report path redraw here; earlier branches redraw
		// through setters or clip callbacks.
		RefreshGraphics();
	}

	public override void Damage(TilesDestroyer destroyer)
	{
		_DamageActions(destroyer);
	}

	public override void DamageAsNearItem(TilesDestroyer destroyer)
	{
		_DamageActions(destroyer);
	}

	public override void DamageAsCenter(TilesDestroyer destroyer)
	{
		_DamageActions(destroyer);
	}

	protected override void RefreshGraphics()
	{
		// Net, spread and cocoon layers are not touched; their setters redraw them.
		RefreshUpperBlockGraphics();
		RefreshUpperLockGraphics();
		RefreshLocustsGraphics();
	}

	private IEnumerator DamageCooldown()
	{
		// After 0.1 seconds hits are accepted again.
		yield return new WaitForSeconds(0.1f);
		_canDamage = true;
	}
		
	public void OnHideAnimEnds(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		// Removing the handler first means it runs once, even if _anim plays more clips.
		_anim.AnimationCompleted -= OnHideAnimEnds;
		MyFieldController.TaskController.ReportAcorn2Destroyed(this);
		// Destroy takes effect at the end of the frame, so Coords is still valid for the calls
		// below.
		Destroy(gameObject);
		_destroyer.ClearMainField(Coords);
		_destroyer.OnSingleTileDamaged(this, false);
		SoundManager.PlaySound(SoundType.ExplosionBomb);
	}

	public bool UnderBlockade()
	{
		return !IsCanSelect();
	}

	//Net Interactable
	public bool IsOnNet()
	{
		return _isOnNet;
	}

	public void SetNetState(bool enabled, bool animated = false)
	{
		_isOnNet = enabled;
		RefreshNetGraphics();

		if (_isOnNet && animated)
		{
			// Only an animated enable fires the trigger.
			NetGraphics.GetComponent<Animator>().SetTrigger("NetAwake");
		}
	}

	public bool CanBeTargetForNet()
	{
		// Locust and bee are not among the conditions, so they do not block net targeting.
		return !(IsOnNet() || IsInUpperBlock() || IsUpperLocked()
		         || IsOnSpread() || IsOnRoot() || IsOnCocoon());
	}
	//Net Interactable final

	public bool CanBeSourceForNet()
	{
		// Needs the net itself and none of the five other coverings.
		return IsOnNet() && !(IsInUpperBlock() || IsUpperLocked()
		                      || IsOnSpread() || IsOnRoot() || IsOnCocoon());
	}

	private void RefreshNetGraphics()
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

	public bool IsUpperLocked()
	{
		return _upperLockLevel > 0;
	}

	public void DamageUpperLock()
	{
		// The clip for the pre-hit level plays: 1 to 0 plays Break1, and the refresh after it
		// hides the lock.
		_upperLockLevel--;

		if (_upperLockLevel < 0) 
			return;
		
		if (_upperLockLevel == 0) 
			UpperLockAnimator.Play("UpperLock_Break1");
		
		else if (_upperLockLevel == 1)
			UpperLockAnimator.Play("UpperLock_Break2");
		
		else 
			Debug.Log("cannot play animation for upper level: " + _upperLockLevel);			
		
	}

	public void SetUpperLockState(int level)
	{
		_upperLockLevel = level;
		RefreshUpperLockGraphics();
	}

	public int GetUpperLockState()
	{
		return _upperLockLevel;
	}

	private void RefreshUpperLockGraphics()
	{
		// Level 0 hides the lock; levels 1 and 2 show a stopped first frame, and others are
		// logged.
		if (_upperLockLevel == 0)
		{
			UpperLockAnimator.gameObject.SetActive(false);
			return;
		}

		UpperLockAnimator.gameObject.SetActive(true);

		if (_upperLockLevel == 1)
		{
			UpperLockAnimator.Play("UpperLock_Break1");	
			UpperLockAnimator.StopAndResetFrame();
			return;
		}

		if (_upperLockLevel == 2)
		{
			UpperLockAnimator.Play("UpperLock_Break2");	
			UpperLockAnimator.StopAndResetFrame();
			return;
		}
		
		Debug.Log("cannot state for upper level: " + _upperLockLevel);			
		
	}

	private void OnUpperLock_AnimationCompleted(tk2dSpriteAnimator arg1, tk2dSpriteAnimationClip arg2)
	{
		RefreshGraphics();
	}

	public bool IsOnSpread()
	{
		return _isOnSpread;
	}

	public void SetSpreadState(bool enabled)
	{
		_isOnSpread = enabled;
		RefreshSpreadGraphics();
	}

	public bool CanBeTargetForSpread(Data.Seasons.SpreadInfo spreadInfo)
	{
		// Always false; sand is placed here only through SetSpreadState.
		return false;
	}

	private void RefreshSpreadGraphics()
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

	private void RefreshUpperBlockGraphics()
	{
		// The crate sprite stands in for the item: while any level 1 to 5 is drawn the main
		// renderer is off.
		if (_upperBlockLevel == 1)
		{
			UpperBlockAnimator.gameObject.SetActive(true);
			UpperBlockAnimator.Play("UpperBlock_Break1");	
			UpperBlockAnimator.StopAndResetFrame();
			MainSprite.GetComponent<Renderer>().enabled = false;
		}
		else if (_upperBlockLevel == 2)
		{
			UpperBlockAnimator.gameObject.SetActive(true);
			UpperBlockAnimator.Play("UpperBlock_Break2");
			UpperBlockAnimator.StopAndResetFrame();
			MainSprite.GetComponent<Renderer>().enabled = false;
		}
		else if (_upperBlockLevel == 3)
		{
			UpperBlockAnimator.gameObject.SetActive(true);
			UpperBlockAnimator.Play("UpperBlock_Break3");	
			UpperBlockAnimator.StopAndResetFrame();
			MainSprite.GetComponent<Renderer>().enabled = false;
		}
		else if (_upperBlockLevel == 4)
		{
			UpperBlockAnimator.gameObject.SetActive(true);
			UpperBlockAnimator.Play("UpperBlock_Break4");
			UpperBlockAnimator.StopAndResetFrame();
			MainSprite.GetComponent<Renderer>().enabled = false;	
		}
		else if (_upperBlockLevel == 5)
		{
			UpperBlockAnimator.gameObject.SetActive(true);
			UpperBlockAnimator.Play("UpperBlock_Break5");	
			UpperBlockAnimator.StopAndResetFrame();
			MainSprite.GetComponent<Renderer>().enabled = false;
		}
		else
		{
			UpperBlockAnimator.gameObject.SetActive(false);
			MainSprite.GetComponent<Renderer>().enabled = true;
		}
	}

	public void SetUpperBlockState(int level)
	{
		_upperBlockLevel = level;
		RefreshUpperBlockGraphics();
	}

	public void DecreaseUpperBlockState()
	{
		// The clip shown is for the level before the hit (4 to 3 plays Break4); a level below 0 is
		// clamped to 0 without a clip.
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

	public int GetUpperBlockState()
	{
		return _upperBlockLevel;
	}

	private void OnUpperBlock_AnimationCompleted(tk2dSpriteAnimator arg1, tk2dSpriteAnimationClip arg2)
	{
		RefreshGraphics();
	}

	public bool IsOnLocust() 
	{
		return _isOnLocust;
	}

	

	public void RefreshLocustsGraphics()
	{
		try
		{
			// Acts on every locust on the field; a NullReferenceException is caught and the
			// refresh ends silently.
			if (MyFieldController.GetLocusts().Count > 0)
			{
				foreach (var locust in MyFieldController.GetLocusts())
				{
					locust.HideLocustGraphics();
				}
			}
		}
		catch (NullReferenceException)
		{
		}
	}

	public void SetLocusState(bool isOnLocust)
	{
		// Grey bubbles mark removal; enabling only sets the flag.
		if (!isOnLocust)
		{
			MyFieldController.ParticlesController.EmmitBuubles(Coords, Color.grey);
		}
		_isOnLocust = isOnLocust;
	}

	public void DamageCocoon()
	{
		SetCocoonState(false);
	}

	private void RefreshCocoonGraphics()
	{
		if (_isOnCocoon)
		{
			// Hides the item and lock renderers under the cocoon; removal restores them and
			// redraws via RefreshGraphics.
			CocoonGraphics.gameObject.SetActive(true);
			MainSprite.GetComponent<Renderer>().enabled = false;
			UpperLockAnimator.GetComponent<Renderer>().enabled = false;
		}
		else
		{
			CocoonGraphics.gameObject.SetActive(false);
			MainSprite.GetComponent<Renderer>().enabled = true;
			UpperLockAnimator.GetComponent<Renderer>().enabled = true;
			RefreshGraphics();
		}
	}

	public void SetCocoonState(bool enabled)
	{
		if (enabled)
		{
			// Saves Type before overwriting it with TileRed; removal restores it and spawns
			// CocoonDeathAnimation with z lowered by 15.
			_preserveCocoonType = Type;
			Type = ItemType.TileRed;
		}
		else
		{
			Type = _preserveCocoonType;
			Instantiate(CocoonDeathAnimation, new Vector3(transform.position.x, transform.position.y, transform.position.z - 15),
				Quaternion.identity);
		}
		
		_isOnCocoon = enabled;
		RefreshCocoonGraphics();
	}

	public bool IsOnCocoon()
	{
		return _isOnCocoon;
	}

	//IBeeInteractable
	public bool IsOnBee()
	{
		return _isOnBee;
	}

	public bool CanBeTargetForBee(Data.Seasons.BeeInfo beeInfo)
	{
		// Always false, so no bee targets this item.
		return false;
	}

	public bool CanBeeFlyAway()
	{
		// Five coverings keep a bee from flying away; root, locust and bee do not.
		return !(IsInUpperBlock() || IsUpperLocked() || IsOnSpread() || IsOnNet() || IsOnCocoon());
	}

	public void SetBeeState(bool isOnBee)
	{
		if (!isOnBee)
		{
			MyFieldController.ParticlesController.EmmitBuubles(Coords, Color.grey);
		}
		_isOnBee = isOnBee;
	}
}
