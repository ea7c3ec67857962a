/*
 * Runs a beehive that counts down toward spawning bees and plays a spawn clip before handing off
 * to an injected spawn callback. SetHiveRules sets the countdown source and limits.
 * UpdateHiveSpawn advances the countdown once per call and says whether a bee may spawn. SpawnBee
 * resets the countdown and starts the clip. When the clip completes, AnimateIdle fires the
 * callback and tells the field controller the spawn is done.
 */
using UnityEngine;
using Data.Seasons;
using System;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class Hive : BaseItem, IBeeAvailable
{
    [SerializeField]
    private tk2dSpriteAnimator _anim;

    private float _bee1Posibility;
    private float _bee2Posibility;

    private int _startingCountToSpawn;
    private int _countToSpawn;

    private int _hiveMaxBeeCount;
    private int _spawnedBee;

    private bool _spawnImplIsSet;
    private bool _isTilesMode;

    private Action<ItemCoords, int, bool> _spawn;

    public void SetHiveRules(BeeHiveValue data)
    {
        // Set spawning pattern
        _hiveMaxBeeCount = data.count > 0 ? data.count : Int32.MaxValue;

        _bee1Posibility = data.weightBee1;
        _bee2Posibility = data.weightBee2;

        // In tiles mode the countdown drops by the tiles destroyed in the turn; otherwise it drops
        // by one per call.
        if (data.steep > 0)
        {
            _startingCountToSpawn = data.steep;
            _isTilesMode = true;
        }
        else
        {
            _startingCountToSpawn = data.player_moves;
            _isTilesMode = false;
        }

        _countToSpawn = _startingCountToSpawn;

        _anim.AnimationCompleted += AnimateIdle;
    }

    public void SetSpawnImpl(Action<ItemCoords, int, bool> spawn)
    {
        // Only the first implementation is kept. It must be set before a spawn clip completes,
        // since AnimateIdle invokes it.
        if (!_spawnImplIsSet)
        {
            _spawnImplIsSet = true;
            _spawn = spawn;
        }
    }

    private void AnimateIdle(tk2dSpriteAnimator arg1, tk2dSpriteAnimationClip arg2)
    {
        _anim.Play("Beehive1_next");
        _anim.Stop();

        _spawn(Coords, _spawnedBee, true);

        MyFieldController.HiveDoneSpawn();
    }

    public bool UpdateHiveSpawn(int beesOnField)
    {
        if (_isTilesMode)
        {
            _countToSpawn -= MyFieldController.TilesDestroyedInTurn;
        }
        else
        {
            --_countToSpawn;
        }

        // Check spawning rules
        if (_countToSpawn <= 0 && _hiveMaxBeeCount > 0)
        {
            // A field maximum of 0 means no cap. When the cap blocks a spawn, the counter stays at
            // or below zero, so the hive retries on the next call. Example: steep 5 with 7 tiles
            // destroyed gives -2, which is clamped to 0.
            if (beesOnField < MyFieldController.TaskController.GetMaxBeesOnField() || MyFieldController.TaskController.GetMaxBeesOnField() == 0)
            {
                _countToSpawn = 0;

                return true;
            }
        }

        return false;
    }

    public void SpawnBee()
    {
        // Check spawning pattern
        _spawnedBee = _BeeKindToSpawn();

        _countToSpawn = _startingCountToSpawn;
        _hiveMaxBeeCount--;

        AnimateSpawn(_spawnedBee);
    }

    private void AnimateSpawn(int bee)
    {
        if (bee == 1)
        {
            _anim.Play("Beehive1_next");
            _anim.PlayFrom(0);
        }
        else
        {
            _anim.Play("Beehive2_next");
            _anim.PlayFrom(0);
        }
    }

    private int _BeeKindToSpawn()
    {
        // A uniform draw at or below weightBee1 picks kind 1, otherwise kind 2; weightBee1 of 0.3
        // gives kind 1 about 30% of the time.
        return Random.Range(0f, 1f) <= _bee1Posibility ? 1 : 2;
    }

    private void OnDisable()
    {
        _anim.AnimationCompleted -= AnimateIdle;
    }

    /// <summary>
    /// A hive never holds or accepts a bee and never keeps one from flying away.
    /// </summary>
    public bool IsOnBee()
    {
        return false;
    }

    public bool CanBeTargetForBee(BeeInfo beeInfo)
    {
        return false;
    }

    public bool CanBeeFlyAway()
    {
        return true;
    }

    public void SetBeeState(bool enabled)
    {
        // nothing
    }
}
