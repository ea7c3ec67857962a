/*
 * Models a field item that sits under stackable coverings (net, root, sand spread, crate block,
 * metal lock, locust, cocoon, bee) and can only be broken once it is bare. Damage,
 * DamageAsNearItem and DamageAsCenter all route into _DamageActions. Each call handles at most one
 * layer in a fixed priority and reports to the TilesDestroyer. Only a direct Damage call on a bare
 * item starts the break clip; its completion handler reports the item to the task controller,
 * destroys it and clears its cell. Each setter redraws its own layer, while RefreshGraphics
 * redraws the crate, lock and locust layers together.
 */
using System;
using System.Collections;
using UnityEngine;

public class Acorn : SelectableItem, ISpreadable, IBeeAvailable, INetInteractable
{
	[SerializeField]
	private tk2dSpriteAnimator _anim;

	/// <summary>
	/// Destroyer kept from the hit that started the break clip, so OnHideAnimEnds can clear the
	/// cell and report to it once the clip ends.
	/// </summary>
	private TilesDestroyer _destroyer;

	/// <summary>
	/// Set when the break clip starts; later hits take the plain report path, so the clip and its
	/// handler start only once.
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
	/// Item type saved by SetCocoonState(true) and restored on removal, because a cocooned item has
	/// its Type overwritten with TileRed.
	/// </summary>
	public ItemType _preserveCocoonType;

	public GameObject CocoonDeathAnimation;

	/// <summary>
	/// Cleared for 0.1 seconds after a root hit; while false, every damage call only redraws.
	/// </summary>
	private bool _canDamage = true;

	/// <summary>
	/// Lock strength: 0 is unlocked, and RefreshUpperLockGraphics draws levels 1 and 2.
	/// </summary>
	private int _upperLockLevel;
	/// <summary>
	/// Crate strength: 0 is no crate, and RefreshUpperBlockGraphics draws levels 1 to 5.
	/// </summary>
	private int _upperBlockLevel;
	private bool _isOnSpread;
	private bool _isOnLocust;
	private bool _isOnBee;

	private void Awake()
	{
		// Paired with the removals in OnDestroy; each finished break clip calls RefreshGraphics,
		// which hides a lock or crate whose level has reached 0.
		UpperLockAnimator.AnimationCompleted += OnUpperLock_AnimationCompleted;
		UpperBlockAnimator.AnimationCompleted += OnUpperBlock_AnimationCompleted;
	}

	private void OnDestroy()
	{
		UpperLockAnimator.AnimationCompleted -= OnUpperLock_AnimationCompleted;
		UpperBlockAnimator.AnimationCompleted -= OnUpperBlock_AnimationCompleted;
	}

	public override bool IsCanSelect()
	{
		// Any single covering makes the item unselectable; UnderBlockade returns the inverse.
		return !(IsOnNet() || IsOnRoot() || IsOnSpread() || IsInUpperBlock() || IsUpperLocked() || IsOnLocust() || IsOnCocoon() || IsOnBee());
	}

	public override bool IsCanDamageBackField()
	{
		// The same eight flags as IsCanSelect: a covered item passes no damage to the field behind
		// it.
		return !(IsOnSpread() || IsInUpperBlock() || IsUpperLocked() || IsOnLocust()  || IsOnNet() || IsOnRoot() || IsOnCocoon() || IsOnBee());
	}

	private void _DamageActions(TilesDestroyer destroyer, bool direct = false)
	{
		// During the root cooldown the hit only redraws, and the destroyer gets no report.
		if (!_canDamage)
		{
			RefreshGraphics();
			return;
		}

		// Cocoon is checked first, so a cocooned item loses only the cocoon, whatever else it
		// carries.
		if (IsOnCocoon())
		{
			DamageCocoon();
			destroyer.OnSingleTileDamaged(this, false);	
			return;
		}

		// A locust or bee here takes the hit itself unless this item blocks it; if none is found
		// at Coords, control falls through to the net and later checks.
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

		// From here each branch removes one layer and reports the tile, so a netted item with a
		// level 2 lock needs three hits before it is bare.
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

		// The cooldown starts before DecreaseRootLevel, so two hits within 0.1 seconds remove only
		// one root level.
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
		
		// Reached only when no covering applied; only a direct hit on an item not already breaking
		// starts "StoneBreak", while near, center or repeat hits just report the tile.
		if (IsCanSelect() && direct && !_hitDetected)
		{
			_hitDetected = true;
			_destroyer = destroyer;
			// The destroyer report is deferred to OnHideAnimEnds; PlayFrom(0) restarts the clip at
			// its first frame.
			_anim.AnimationCompleted += OnHideAnimEnds;
			_anim.Play("StoneBreak");
			_anim.PlayFrom(0);
		}
		else
		{
			destroyer.OnSingleTileDamaged(this, false);	
		}

		// Branches that return early rely on their setters or clip callbacks to redraw instead.
		RefreshGraphics();
	}

	/// <summary>
	/// The only entry that passes direct as true, hence the only one able to start the break clip.
	/// </summary>
	public override void Damage(TilesDestroyer destroyer)
	{
		_DamageActions(destroyer, true);
	}

	public override void DamageAsNearItem(TilesDestroyer destroyer)
	{
		_DamageActions(destroyer);
	}

	public override void DamageAsCenter(TilesDestroyer destroyer)
	{
		_DamageActions(destroyer);
	}

	private IEnumerator DamageCooldown()
	{
		yield return new WaitForSeconds(0.1f);
		_canDamage = true;
	}
		
	public void OnHideAnimEnds(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		// Unsubscribing first keeps this handler from running for a later clip on _anim.
		_anim.AnimationCompleted -= OnHideAnimEnds;
		MyFieldController.TaskController.ReportAcornDestroyed(this);
		// Unity defers Destroy to the end of the frame, so the calls below still run and can read
		// Coords.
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
			// The trigger fires only for an animated enable; disabling just hides the net.
			NetGraphics.GetComponent<Animator>().SetTrigger("NetAwake");
		}
	}

	public bool CanBeTargetForNet()
	{
		// Locust and bee do not stop a net from targeting this item.
		return !(IsOnNet() || IsInUpperBlock() || IsUpperLocked()
	                       || IsOnSpread() || IsOnRoot() || IsOnCocoon());
	}
	//Net Interactable final

	public bool CanBeSourceForNet()
	{
		// A netted item can pass its net on only while none of these other coverings is on it.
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
		// The clip for the level before the hit plays: 2 to 1 plays Break2, 1 to 0 plays Break1,
		// and the completion refresh then hides the lock.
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
		// Levels 1 and 2 show the first frame of their break clip, stopped; other nonzero levels
		// are logged and leave the animator active.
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
		// Always false, so sand arrives on this item only through SetSpreadState.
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
		// Levels 1 to 5 show the first frame of the matching break clip and hide the main sprite;
		// any other level hides the crate and shows the item.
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
		// Plays the clip of the level before the hit, e.g. 3 to 2 plays Break3; a level below 0 is
		// clamped back to 0 with no clip.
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
		// Hides every locust's graphics on the field, not just one here; a NullReferenceException
		// during the lookup or loop is caught and ignored.
		try
		{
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
		// Removal emits grey bubbles at this cell; enabling sets only the flag.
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
			// The cocoon hides the item sprite and the lock renderer; removal shows both and calls
			// RefreshGraphics.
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
			// Removal also spawns CocoonDeathAnimation at this position with z lowered by 15.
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
		// Always false, so a bee never picks this item as a target.
		return false;
	}

	public bool CanBeeFlyAway()
	{
		// Root, locust and bee do not stop a bee from flying away; the five listed coverings do.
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
	//IBeeInteractable final

	protected override void RefreshGraphics()
	{
		// Net, spread and cocoon are redrawn by their own setters, not here.
		RefreshUpperBlockGraphics();
		RefreshUpperLockGraphics();
		RefreshLocustsGraphics();
	}
}
