/*
 * A breakable background tile with up to three damage levels that can never be selected. SetLevel
 * stores the level and shows its break clip frozen on the first frame. Each Damage lowers the
 * level, then a coroutine plays the break clip, tells the destroyer whether the tile is gone and,
 * after another delay, reports the destruction to the task controller once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BackItem : SelectableItem
{
    public tk2dSpriteAnimator MainSpriteAnimator;
    private TilesDestroyer _tilesDestroyer;
    private int _level;
    private bool _destoyReported;

    public override bool IsCanSelect()
    {
        return false;
    }

    protected override void RefreshGraphics()
    {
        if (_level == 1)
        {
            MainSpriteAnimator.Play("BackItem_Break1");
            MainSpriteAnimator.StopAndResetFrame();
        }
        else if (_level == 2)
        {
            MainSpriteAnimator.Play("BackItem_Break2");
            MainSpriteAnimator.StopAndResetFrame();
        }
        else if (_level == 3)
        {
            MainSpriteAnimator.Play("BackItem_Break3");
            MainSpriteAnimator.StopAndResetFrame();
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
        SoundManager.PlaySound(SoundType.Stone);
        // This is read after the delay, so a second Damage within that 0.1 s is already counted
        // here.
        var isDestroy = _level <= 0;
        System.Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> animationCompleted = null;
        // This one-shot handler removes itself so later clips do not rerun it. It then either
        // restores the frozen frame for the new level or removes the object.
        animationCompleted = (animator, clip)=>
        {
            MainSpriteAnimator.AnimationCompleted -= animationCompleted;
            if (!isDestroy)
            {
                RefreshGraphics();
            }
            else
            {
                Destroy(gameObject);
            }
        };
        MainSpriteAnimator.AnimationCompleted += animationCompleted;
        // The clip is the one for the level before the hit: 3 to 2 plays BackItem_Break3, and 1 to
        // 0 plays BackItem_Break1.
        if (_level == 0)
        {
            MainSpriteAnimator.Play("BackItem_Break1");
        }
        else if (_level == 1)
        {
            MainSpriteAnimator.Play("BackItem_Break2");
        }
        else if (_level == 2)
        {
            MainSpriteAnimator.Play("BackItem_Break3");
        }
        tilesDestroyer.OnSingleTileDamaged(this, isDestroy);
        yield return new WaitForSeconds(0.1f);
        if (isDestroy && !_destoyReported)
        {
            MyFieldController.TaskController.ReportBackItemDestroyed(this);
            _destoyReported = true;
        }
    }

    private void OnMainSprite_AnimationCompleted(tk2dSpriteAnimator arg1, tk2dSpriteAnimationClip arg2)
    {
        RefreshGraphics();
    }
}
