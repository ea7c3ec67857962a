/*
 * A collectable bottom item whose sprite depends on its type and which can sit under covering
 * layers: net, upper lock, root, spread and upper block. While any layer is present it cannot be
 * selected. Each direct hit removes or weakens one layer in a fixed order, and only a hit with no
 * layer left destroys the item and reports it to the task controller. Break clips on the lock and
 * block animators end in RefreshGraphics, which redraws every layer from the stored levels. A hit
 * therefore changes a level and plays a clip, and the completion shows the new state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BottomItem : SelectableItem, ISpreadable, INetInteractable
{
    private bool _isOnNet;
    public GameObject NetGraphics;
    public tk2dSpriteAnimator UpperLockAnimator;
    public tk2dSpriteAnimator UpperBlockAnimator;
    public GameObject SpreadGraphics;
    private int _upperLockLevel;
    private int _upperBlockLevel;
    private bool _isOnSpread;
    private bool _canDamage = true;

    void Awake()
    {
        // The handlers are attached once here and removed in OnDestroy, so they fire for every
        // clip these two animators finish.
        UpperLockAnimator.AnimationCompleted += OnUpperLock_AnimationCompleted;
        UpperBlockAnimator.AnimationCompleted += OnUpperBlock_AnimationCompleted;
    }

    void OnDestroy()
    {
        UpperLockAnimator.AnimationCompleted -= OnUpperLock_AnimationCompleted;
        UpperBlockAnimator.AnimationCompleted -= OnUpperBlock_AnimationCompleted;
    }

    public override void Damage(TilesDestroyer destroyer)
    {
        // Root damage clears this flag for 0.1 s, so every direct hit in that window is ignored
        // entirely.
        if (_canDamage)
        {
            // Reported as destroyed only when no layer is left. The report is sent before a layer
            // is peeled, so a hit that removes the last layer still counts only as damage.
            destroyer.OnSingleTileDamaged(this, (!(IsOnNet() || IsOnRoot() || IsUpperLocked() || IsOnSpread() || IsInUpperBlock())));
            // Layers go one per hit in this order: net, lock, root, spread, block. For example, a
            // netted item under a lock loses the net first and the lock on the next hit.
            if (IsOnNet())
            {
                SetNetState(false);
                return;
            }
            if (IsUpperLocked())
            {
                SoundManager.PlaySound(SoundType.Metal);
                DamageUpperLock();
                return;
            }
            if (IsOnRoot())
            {
                _canDamage = false;
                StartCoroutine(DamageCooldown());
                DecreaseRootLevel();
                return;
            }
            if (IsOnSpread())
            {
                SoundManager.PlaySound(SoundType.Sand);
                SetSpreadState(false);
                MyFieldController.SpreadDamaged();
                MyFieldController.ParticlesController.EmmitSpread(Coords);
                return;
            }
            if (IsInUpperBlock())
            {
                DecreaseUpperBlockState();
                SoundManager.PlaySound(SoundType.Crate);
                return;
            }
            // The flag keeps a repeated final hit from reporting the item twice.
            if (!_destroyReported)
            {
                MyFieldController.TaskController.ReportBottomItemDestroyed(this);
                _destroyReported = true;
            }
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Nearby blasts reach only root, spread and block, one layer per call, and never net or lock.
    /// The base call always reports the item as damaged, not destroyed.
    /// </summary>
    public override void DamageAsNearItem(TilesDestroyer destroyer)
    {
        if (IsOnRoot() && _canDamage)
        {
            _canDamage = false;
            DecreaseRootLevel();
            StartCoroutine(DamageCooldown());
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
        base.DamageAsNearItem(destroyer);
    }

    /// <summary>
    /// Restores damage after 0.1 s; only the root branches of both damage paths start it.
    /// </summary>
    IEnumerator DamageCooldown()
    {
        yield return new WaitForSeconds(0.1f);
        _canDamage = true;
    }

    public void RefreshBottomGraphics()
    {
        // Types other than these five leave the sprite unchanged.
        switch (Type)
        {
            case ItemType.BottomItem:
                MainSprite.SetSprite("boot");
                break;
            case ItemType.Manure:
                MainSprite.SetSprite("manure");
                break;
            case ItemType.Glove:
                MainSprite.SetSprite("glove");
                break;
            case ItemType.Hose:
                MainSprite.SetSprite("hose");
                break;
            case ItemType.Bailer:
                MainSprite.SetSprite("bailer");
                break;
        }
    }

    protected override void RefreshGraphics()
    {
        // The block is drawn first because it hides or shows the main sprite that the type sprite
        // is then set on.
        RefreshUpperBlockGraphics();
        RefreshUpperLockGraphics();
        RefreshBottomGraphics();
    }

    public override bool IsCanSelect()
    {
        return !(IsOnNet() || IsOnRoot() || IsOnSpread() || IsInUpperBlock() || IsUpperLocked());
    }

    public bool UnderBlockade()
    {
        return !IsCanSelect();
    }

    public void SetNetState(bool netState, bool animated = false)
    {
        _isOnNet = netState;
        RefreshNetGraphics();
    }

    public bool IsOnNet()
    {
        return _isOnNet;
    }

    public bool CanBeTargetForNet()
    {
        return false;
    }

    /// <summary>
    /// True only while the net is on and none of the other layers is present.
    /// </summary>
    public bool CanBeSourceForNet()
    {
        return IsOnNet() && !(IsInUpperBlock() || IsUpperLocked() || IsOnSpread() || IsOnRoot());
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

    /// <summary>
    /// The clip is the one for the level before the hit: 2 to 1 plays UpperLock_Break2, and 1 to 0
    /// plays UpperLock_Break1, after which completion hides the lock. With no lock the level drops
    /// below zero and nothing plays.
    /// </summary>
    public void DamageUpperLock()
    {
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

    public void SetUpperLockState(int level) {
        _upperLockLevel = level;
        RefreshUpperLockGraphics();
    }

    public int GetUpperLockState()
    {
        return _upperLockLevel;
    }

    private void RefreshUpperLockGraphics()
    {
        // Level 0 hides the lock, and 1 and 2 show the first frame of their break clip. Any other
        // level keeps the lock object active and only logs.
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
        // Levels 1 to 5 show the block frame for that level and hide the item sprite beneath it.
        // Zero, negative or larger levels hide the block and show the item.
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
        // Clamped at zero so an extra hit leaves no negative level. The clip again matches the
        // level before the hit: 5 to 4 plays UpperBlock_Break5, and 1 to 0 plays
        // UpperBlock_Break1.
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
}
