/*
 * Models a crow obstacle with two lives. The first hit stuns it, the second removes it from the
 * field, and a stunned crow that was not hit during the turn can be healed by RecoverCrow. It is
 * drawn with a static idle sprite plus separate animators for idle, stunning, stunned and
 * recovery. PlayAnimation and the AnimationCompleted handlers registered in Start switch between
 * them. A coroutine replays the idle clip at random intervals until the crow dies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class Crow : SelectableItem
{
    [SerializeField]
    private GameObject spriteIdle;
    [SerializeField]
    private tk2dSpriteAnimator animIdle;
    [SerializeField]
    private tk2dSpriteAnimator animStunProcess;
    [SerializeField]
    private tk2dSpriteAnimator animStun;
    [SerializeField]
    private tk2dSpriteAnimator animRecoverProcess;

    /// <summary>
    /// Starts at 2; a value of 1 means stunned, and 0 or less means destroyed.
    /// </summary>
    private int lives = 2;
    /// <summary>
    /// Set by each hit and cleared only by SetNotBeatenState. RecoverCrow must run before that
    /// reset in a turn, or a crow stunned this turn would heal at once.
    /// </summary>
    private bool crowGetHitThisTurn;
    private bool crowIsDead;
    private CrowConditions crowStatus;
    private int animationDelay;

    public override bool IsCanSelect()
    {
        return false;
    }

    public override void Damage(TilesDestroyer destroyer)
    {
        HitCrow();

        // Removing the handlers and setting crowIsDead stop the animation callbacks and end the
        // CrowTime loop for this crow.
        if (lives <= 0)
        {
            animIdle.AnimationCompleted -= SetIdleSprite;
            animStunProcess.AnimationCompleted -= StunAnimationCompleted;
            animRecoverProcess.AnimationCompleted -= RecoverAnimationCompleted;
            crowIsDead = true;
            MyFieldController.TaskController.ReportCrowDestroyed(this);

            DamageFinal(destroyer);
        }

        // Runs for every hit, including the one that destroys the crow, and always passes false.
        destroyer.OnSingleTileDamaged(this, false);
    }

    private void DamageFinal(TilesDestroyer destroyer)
    {
        Destroy(gameObject);

        // Clear
        destroyer.ClearMainField(Coords);
    }

    /// <summary>
    /// Damage from a neighbouring blast or as the blast centre counts as one ordinary hit.
    /// </summary>
    public override void DamageAsNearItem(TilesDestroyer destroyer)
    {
        Damage(destroyer);
    }

    public override void DamageAsCenter(TilesDestroyer destroyer)
    {
        Damage(destroyer);
    }

    private void Start()
    {
        // MainSprite stays hidden; the crow is drawn by spriteIdle and the animator objects.
        MainSprite.enabled = false;
        // initial state idle
        crowStatus = CrowConditions.Idling;
        StartCoroutine(CrowTime());
        animIdle.AnimationCompleted += SetIdleSprite;
        animStunProcess.AnimationCompleted += StunAnimationCompleted;
        animRecoverProcess.AnimationCompleted += RecoverAnimationCompleted;
    }

    private void HitCrow()
    {
        lives--;
        crowGetHitThisTurn = true;

        // Play stunned animation
        if (lives == 1)
        {
            crowStatus = CrowConditions.Stunned;
            RefreshCrowNow();
        }
    }


    public void RecoverCrow()
    {
        // Heals only a stunned crow (lives 1) that was not hit since the last SetNotBeatenState.
        // Lives return to 2 and the recovery clip plays.
        if (lives == 1 && !crowGetHitThisTurn)
        {
            lives++;

            // Play recovered animation
            crowStatus = CrowConditions.Idling;
            RefreshCrowNow();
        }
    }


    public void SetNotBeatenState()
    {
        crowGetHitThisTurn = false;
    }

    IEnumerator CrowTime()
    {
        // Integer Random.Range excludes its upper bound, so the delay is 3 to 6 seconds.
        animationDelay = Random.Range(3, 7);
        while (!crowIsDead)
        {
            yield return new WaitForSeconds(1.0f);
            // Counts down once per second; at zero, RefreshCrowByTimer rolls a new delay and tries
            // the idle clip.
            animationDelay--;
            if (animationDelay <= 0)
            {
                RefreshCrowByTimer();
            }
        }

        yield return null;
    }

    void RefreshCrowByTimer()
    {
        animationDelay = Random.Range(3, 7);

        PlayAnimation(true);
    }

    void RefreshCrowNow()
    {
        PlayAnimation(false);
    }

    void PlayAnimation(bool updByTimer)
    {
        // updByTimer separates the idle flourish (true) from a state change caused by a hit or a
        // recovery (false). A timer tick while Stunned changes nothing.
        switch (crowStatus)
        {
            case CrowConditions.Idling:
                if (updByTimer)
                {
                    spriteIdle.SetActive(false);
                    animIdle.gameObject.SetActive(true);
                    animIdle.PlayFrom(0);
                }
                else
                {
                    // do it fast because need to stand on place when hit
                    animStun.gameObject.SetActive(false);
                    animRecoverProcess.gameObject.SetActive(true);
                    animRecoverProcess.PlayFrom(0);
                }
                break;
            case CrowConditions.Stunned:
                // timer should do nothing on stunned, waiting for new hit
                if (!updByTimer)
                {
                    spriteIdle.SetActive(false);
                    animIdle.gameObject.SetActive(false);
                    animStunProcess.gameObject.SetActive(true);
                    animStunProcess.PlayFrom(0);
                }
                break;
        }
    }

    /// <summary>
    /// Recovery ends on the static idle sprite.
    /// </summary>
    private void RecoverAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        animRecoverProcess.gameObject.SetActive(false);
        animIdle.gameObject.SetActive(false);
        spriteIdle.SetActive(true);
    }

    /// <summary>
    /// Swaps the one-off stunning clip for the stunned clip, which stays active until a recovery
    /// hides it.
    /// </summary>
    private void StunAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        animStunProcess.gameObject.SetActive(false);
        animStun.gameObject.SetActive(true);
        animStun.PlayFrom(0);
    }

    private enum CrowConditions
    {
        Idling,
        Stunned,
    }

    /// <summary>
    /// Ends a timer-driven idle clip by returning to the static sprite.
    /// </summary>
    private void SetIdleSprite(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        spriteIdle.SetActive(true);
        animIdle.gameObject.SetActive(false);
    }
}
