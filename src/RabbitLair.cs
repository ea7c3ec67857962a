/*
 * Runs a lair that releases rabbit tiles in colours drawn by weight. InitLair must be called
 * first: it stores the LairValue, sets the spawn countdown to steep and sets the release limit to
 * count. The field controller then asks CheckCanSpawn, picks a tile type with ChooseColor, and
 * calls WasSpawned to rearm the countdown and use up one release. AnimateSpawnLair hides the new
 * rabbit tile while the lair plays the clip for its colour, then shows the tile and calls the
 * callback.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Data.Seasons;

public class RabbitLair : BaseItem {
    [SerializeField] private tk2dSpriteAnimator _animation;

    /// <summary>
    /// Countdown to the next spawn. It is measured in destroyed tiles or in used moves, depending
    /// on movesMode, and reset to steep.
    /// </summary>
    private int _countToSpawn;

    /// <summary>
    /// Releases still allowed. When count is 0 this is ignored, so there is no limit.
    /// </summary>
    private int _releaseLimit;

    /// <summary>
    /// Last UsedSteps value seen in moves mode. It makes each move count once, however often
    /// CheckCanSpawn is called in that move.
    /// </summary>
    private int _currentStep;

    private LairValue _data;

    private WeightedRandom<ColorType> _weightedColors;

    public int Steep {
        get { return _data.steep; }
    }

    public int Count {
        get { return _data.count; }
    }

    public void InitLair(LairValue data) {
        _data = data;
        _countToSpawn = Steep;
        _releaseLimit = Count;
        _weightedColors = new WeightedRandom<ColorType>(_data.weights);
    }

    /// <summary>
    /// Only reports readiness. The countdown stays at or below zero until WasSpawned resets it, so
    /// repeated calls keep returning true.
    /// </summary>
    public bool CheckCanSpawn() {
        var taskController = MyFieldController.TaskController;
        if (!_data.movesMode) {
            // Tile mode subtracts the tiles destroyed this turn. For example, steep 5 with 3 and
            // then 4 tiles destroyed reaches -2 on the second turn and allows a spawn.
            _countToSpawn -= MyFieldController.TilesDestroyedInTurn;
            if (_countToSpawn <= 0) {
                if (_releaseLimit > 0 || Count == 0) {
                    return true;
                }
            }
        } else {
            var usedSteps = taskController.UsedSteps;
            if (_currentStep != usedSteps) {
                _countToSpawn--;
                _currentStep = usedSteps;
            }
            if (_countToSpawn <= 0) {
                if (_releaseLimit > 0 || Count == 0) {
                    return true;
                }
            }
        }

        return false;
    }

    public ItemType ChooseColor() {
        ColorType colorType = _weightedColors.GetRandom();
        return Tile.ColorToTileType(colorType);
    }

    public void WasSpawned() {
        _countToSpawn = Steep;
        _releaseLimit--;
    }

    public void AnimateSpawnLair(Tile rabbitTile, System.Action onAnimationEnd) {
        StartCoroutine(SpawnAnimation(rabbitTile, onAnimationEnd));
    }

    private IEnumerator SpawnAnimation(Tile rabbitTile, System.Action callback) {
        rabbitTile.gameObject.SetActive(false);
        bool isAnimationCompleted = false;

        // The handler is declared null first so the lambda can refer to itself and unsubscribe.
        // This stops one spawn from leaving a handler attached for later clips.
        System.Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> action = null;
        action = (animator, clip) => {
            _animation.AnimationCompleted -= action;
            isAnimationCompleted = true;
        };
        _animation.AnimationCompleted += action;
        switch (rabbitTile.Type) {
            case ItemType.TileRed:
                _animation.Play("RabbitRed_Spawn");
                break;
            case ItemType.TileGreen:
                _animation.Play("RabbitGreen_Spawn");
                break;
            case ItemType.TileBlue:
                _animation.Play("RabbitBlue_Spawn");
                break;
            case ItemType.TileYellow:
                _animation.Play("RabbitYellow_Spawn");
                break;
            case ItemType.TilePurple:
                _animation.Play("RabbitPurple_Spawn");
                break;
            case ItemType.TileOrange:
                _animation.Play("RabbitOrange_Spawn");
                break;
            case ItemType.TileWhite:
                _animation.Play("RabbitWhite_Spawn");
                break;
            default:
                _animation.Play("RabbitWhite_Spawn");
                break;
        }
        // Waits one frame at a time until the completion handler fires.
        while (!isAnimationCompleted) {
            yield return 0;
        }
        // Resets the animator to its first frame and stops it before the tile is shown again.
        _animation.SetFrame(0);
        _animation.Stop();
        rabbitTile.gameObject.SetActive(true);
        if (callback != null) {
            callback();
        }
    }

    /// <summary>
    /// A RabbitAll task wins outright. Otherwise the per-colour rabbit targets are summed and other
    /// task types are skipped, so red 3 and blue 2 give 5.
    /// </summary>
    public static int MaxTaskRabbits(Dictionary<TaskType, int> tasks) {
        if (tasks.ContainsKey(TaskType.RabbitAll)) {
            return tasks[TaskType.RabbitAll];
        }

        int totalRabbits = 0;
        foreach (var pair in tasks) {
            switch (pair.Key) {
                case TaskType.RabbitRed:
                case TaskType.RabbitGreen:
                case TaskType.RabbitBlue:
                case TaskType.RabbitYellow:
                case TaskType.RabbitPurple:
                case TaskType.RabbitOrange:
                case TaskType.RabbitWhite:
                    totalRabbits += pair.Value;
                    break;
            }
        }
        return totalRabbits;
    }
}
