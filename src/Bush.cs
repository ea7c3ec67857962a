using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Obstacle that cannot be selected, with three levels. It is removed when the level reaches zero.
/// No sound is played.
/// </summary>
public class Bush : SelectableItem
{
    public tk2dSpriteAnimator MainSpriteAnimator;
    private int _level;
    private bool _destoyReported;

    public override bool IsCanSelect()
    {
        return false;
    }

    protected override void RefreshGraphics()
    {
        switch (_level)
        {
            case 1:
                MainSpriteAnimator.Play("Bush_Break1");
                MainSpriteAnimator.StopAndResetFrame();
                break;
            case 2:
                MainSpriteAnimator.Play("Bush_Break2");
                MainSpriteAnimator.StopAndResetFrame();
                break;
            case 3:
                MainSpriteAnimator.Play("Bush_Break3");
                MainSpriteAnimator.StopAndResetFrame();
                break;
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
        StartCoroutine(PlayAnimation(tilesDestroyer));
    }

    IEnumerator PlayAnimation(TilesDestroyer tilesDestroyer)
    {
        yield return new WaitForSeconds(0.1f);
        // Captured before the clip starts, so the handler acts on this hit's outcome.
        var isDestroy = _level <= 0;
        System.Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> animationCompleted = null;
        // Unsubscribes itself, so each hit's handler runs only once.
        animationCompleted = (animator, clip) =>
        {
            MainSpriteAnimator.AnimationCompleted -= animationCompleted;
            if (!isDestroy)
            {
                RefreshGraphics();
            }
            else
            {
                if (!_destoyReported)
                {
                    _destoyReported = true;
                }
                Destroy(gameObject);
            }
        };
        MainSpriteAnimator.AnimationCompleted += animationCompleted;
        // The clip matches the level before the hit: 3 to 2 plays Bush_Break3; a hit past zero
        // plays Bush_Break1 too, so that the bush still goes.
        switch (System.Math.Max(_level, 0))
        {
            case 0:
                MainSpriteAnimator.Play("Bush_Break1");
                break;
            case 1:
                MainSpriteAnimator.Play("Bush_Break2");
                break;
            case 2:
                MainSpriteAnimator.Play("Bush_Break3");
                break;
        }
        // Reported right after the clip starts, before the bush is destroyed on completion; a
        // second hit that also finds it gone reports it only damaged, so it is counted once.
        tilesDestroyer.OnSingleTileDamaged(this, isDestroy && !_destoyReported);
        _destoyReported = _destoyReported || isDestroy;
    }
}
