/*
 * A bee with two strength levels, animated with idle, flying, transition and burst clips. Damage
 * and DamageAsCenter behave alike: a level-2 bee drops to level 1 and reports that to the task
 * controller. Any other bee is removed through the field controller and plays its burst before the
 * object is destroyed. Both paths tell the destroyer the tile was destroyed. AnimateJump and
 * LandJump switch between flying and idle clips during moves, and IsBlockedBy and CanStepOn decide
 * which cells a bee may use.
 */
using UnityEngine;
using DG.Tweening;

public class Bee : MovingItem
{
    [SerializeField]
    private tk2dSpriteAnimator _anim;
    private int _beeLevel;
    public bool IsMoving = false;
    public bool justFromHive = false;
    private bool _initDone = false;

    protected override void Start()
    {
        GetTransform();
        // Starts the clip at a random point in its first 0.1 s so that bees placed together do not
        // animate in step.
        _anim.PlayFrom(Random.Range(0f, 0.1f));
    }

    public override void Damage(TilesDestroyer destroyer)
    {
        if (_beeLevel == 2)
        {
            SetBeeLevel(1);
            MyFieldController.TaskController.ReportBee2Damaged(this);
            destroyer.OnSingleTileDamaged(this, true);
        }
        else
        {
            destroyer.OnSingleTileDamaged(this, true);
            MyFieldController.DestroyBee(this);
            MyFieldController.TaskController.ReportBeeDamaged(this);
            SetBeeLevel(0);
        }
    }

    public override void DamageAsCenter(TilesDestroyer destroyer)
    {
        if (_beeLevel == 2)
        {
            SetBeeLevel(1);
            MyFieldController.TaskController.ReportBee2Damaged(this);
            destroyer.OnSingleTileDamaged(this, true);
        }
        else
        {
            destroyer.OnSingleTileDamaged(this, true);
            MyFieldController.DestroyBee(this);
            MyFieldController.TaskController.ReportBeeDamaged(this);
            SetBeeLevel(0);
        }
    }

    /// <summary>
    /// _beeLevel takes the given level only on the first call. After that, only the transition
    /// branch changes it, so a later call with 0 or 2 swaps clips without changing the stored
    /// level.
    /// </summary>
    public void SetBeeLevel(int level)
    {
        switch (level)
        {
            case 0:
                _anim.Play("Bee_bang");
                // Subscribing before the clip restarts means the object is destroyed when the
                // burst ends.
                ActivateDestructionSequence();
                _anim.PlayFrom(0);
                break;
            case 1:
                // From level 0, which is the value before any call, level 1 is shown directly as
                // idle; otherwise the bee plays the transition.
                if (_beeLevel == 0)
                {
                    _anim.Play("Bee1_idle");
                     _anim.PlayFrom(Random.Range(0f, 0.1f));
                }
                else
                {
                    _beeLevel = 1;
                    _anim.Play("Bee_transition");
                    ActivateTransitionSequence();
                    _anim.PlayFrom(0);
                }
                break;
            case 2:
                _anim.Play("Bee2_idle");
                _anim.PlayFrom(Random.Range(0f, 0.1f));
                break;
        }
        if (!_initDone)
        {
            _beeLevel = level;
            _initDone = true;
        }
    }

    private void SetBeeFlying(bool flying)
    {
        if (flying)
        {
            if (_beeLevel == 1)
            {
                _anim.Play("Bee1_fly");
                _anim.PlayFrom(0);
            }
            else
            {
                _anim.Play("Bee2_fly");
                _anim.PlayFrom(0);
            }
        }
        else
        {
            if (_beeLevel == 1)
            {
                _anim.Play("Bee1_idle");
                _anim.PlayFrom(0);
            }
            else
            {
                _anim.Play("Bee2_idle");
                _anim.PlayFrom(0);
            }
        }
    }

    public void ActivateDestructionSequence()
    {
        _anim.AnimationCompleted += DestroyGO;
    }

    public void ActivateTransitionSequence()
    {
        _anim.AnimationCompleted += TransmuteBee;
    }

    private void TransmuteBee(tk2dSpriteAnimator arg1, tk2dSpriteAnimationClip arg2)
    {
        _anim.AnimationCompleted -= TransmuteBee;
        _anim.Play("Bee1_idle");
        _anim.PlayFrom(0);
    }

    private void DestroyGO(tk2dSpriteAnimator arg1, tk2dSpriteAnimationClip arg2)
    {
        _anim.AnimationCompleted -= DestroyGO;
        Destroy(gameObject);
    }

    public static bool IsBlockedBy(SelectableItem item)
    {
        if (item is Tile)
        {
            var tile = (Tile)item;
            // An item counts as free only when it is a Tile, Acorn or Acorn2 with none of these
            // layers; every other item type blocks.
            return tile.IsOnNet() || tile.IsInUpperBlock() || tile.IsUpperLocked() || tile.IsOnSpread() || tile.IsOnRoot() || tile.IsOnCocoon();
        }
        else if (item is Acorn)
        {
            var acorn = (Acorn)item;
            return acorn.IsOnNet() || acorn.IsInUpperBlock() || acorn.IsUpperLocked() || acorn.IsOnSpread() || acorn.IsOnRoot() || acorn.IsOnCocoon();
        }
        else if (item is Acorn2)
        {
            var acorn = (Acorn2)item;
            return acorn.IsOnNet() || acorn.IsInUpperBlock() || acorn.IsUpperLocked() || acorn.IsOnSpread() || acorn.IsOnRoot() || acorn.IsOnCocoon();
        }
        return true;
    }

    public bool CanStepOn(BaseItem item, BaseItem backItem, Data.Seasons.BeeInfo beeInfo)
    {
        // The target must accept bees for this info, and the back item must not be a snail or
        // rabbit lair. A null item fails the first test.
        return item is IBeeAvailable
               && (item as IBeeAvailable).CanBeTargetForBee(beeInfo)
               && !(backItem is SnailLair)
               && !(backItem is RabbitLair);
    }

    public void AnimateJump()
    {
        IsMoving = true;
        SetBeeFlying(true);
    }

    public void LandJump()
    {
        IsMoving = false;
        SetBeeFlying(false);
    }
}
