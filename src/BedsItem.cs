/*
 * A garden bed with damage levels that shows one of two idle sprites and plays an explode clip
 * when hit. Damage lowers the level and keeps the destroyer. After a short delay the clip runs,
 * and its completion, or an immediate call when no clip applies, reports the result and removes
 * the bed at level zero or below.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BedsItem : BaseItem
{
    [SerializeField]
    private tk2dSpriteAnimator _anim;
    private TilesDestroyer _tilesDestroyer;
    private int _level;

    protected override void RefreshGraphics()
    {
        // Levels above 1 show the second-state sprite; 1, 0 and anything lower show the first.
        if (_level > 1)
        {
            MainSprite.SetSprite("GardenBedState2_Idle");
        }
        else
        {
            MainSprite.SetSprite("GardenBedState1_Idle");
        }
    }

    public void SetLevel(int level)
    {
        _level = level;
        RefreshGraphics();
    }

    public override void Damage(TilesDestroyer tilesDestroyer)
    {
        _level--;
        _tilesDestroyer = tilesDestroyer;
        StartCoroutine(PlayDamage());
    }

    IEnumerator PlayDamage()
    {
        yield return new WaitForSeconds(0.1f);
        SoundManager.PlaySound(SoundType.BedsDestroy);
        // Clips exist only for landing on 1 or 0; any other level completes at once with no
        // animation.
        if (_level == 1)
        {
            _anim.AnimationCompleted += OnAnimCompleted;
            _anim.Play("Beds2_Explode");
        }
        else if (_level == 0)
        {
            _anim.AnimationCompleted += OnAnimCompleted;
            _anim.Play("Beds1_Explode");
        }
        else
        {
            OnDamageComplete();
        }
    }

    private void OnDamageComplete()
    {
        var isDestroy = _level <= 0;
        if (!isDestroy)
        {
            RefreshGraphics();
        }
        _tilesDestroyer.OnSingleTileDamaged(this, isDestroy);
        _tilesDestroyer = null;
        if (isDestroy)
        {
            Destroy(gameObject);
        }
    }

    private void OnAnimCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        _anim.AnimationCompleted -= OnAnimCompleted;
        OnDamageComplete();
    }
}
