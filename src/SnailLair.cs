/*
 * Runs a lair that releases snail tiles in colours drawn by weight, once enough tiles have been
 * destroyed. InitLair loads the LairValue and arms the countdown and the release limit. The field
 * controller then calls CheckSpawn, ChooseColor and WasSpawned in turn. CheckSpawn also respects
 * the task's cap on snails on the field.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Data.Seasons;

public class SnailLair : BaseItem {
    public GameObject LeafGraphics;

    private int _destroyTilesToSpawn;

    private int _releaseLimit;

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
        _weightedColors = new WeightedRandom<ColorType>(_data.weights);
        _destroyTilesToSpawn = Steep;
        _releaseLimit = Count;

    }

    public bool CheckSpawn(int snailsOnField) {
        // Each call subtracts the tiles destroyed this turn, so a second call in the same turn
        // counts them again.
        _destroyTilesToSpawn -= MyFieldController.TilesDestroyedInTurn;
        var taskController = MyFieldController.TaskController;

        var maxCount = taskController.GetMaxSnailsOnField();

        if (_destroyTilesToSpawn <= 0) {
            if (_releaseLimit > 0 || Count == 0) {
                // A count of 0 removes the release limit and a max of 0 removes the field cap. For
                // example, a max of 2 with 2 snails on the field blocks a spawn.
                if (snailsOnField < maxCount || maxCount == 0) {
                    // The countdown is set to 0 only when a spawn is allowed. When the field cap
                    // blocks the spawn, the countdown stays negative.
                    _destroyTilesToSpawn = 0;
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
        _destroyTilesToSpawn = Steep;
        _releaseLimit--;
    }

    public void AnimateLair() {
        StartCoroutine(LeafAnimation());
    }

    private IEnumerator LeafAnimation() {
        // Runs for 30 frames. The first 15 move the leaf by +2 in x and y and turn it by -6
        // degrees at z -10; the last 15 undo this at z -2, so the leaf ends where it started.
        var frames = 30;
        do {
            LeafGraphics.transform.localPosition = new Vector3((LeafGraphics.transform.localPosition.x + 2), (LeafGraphics.transform.localPosition.y + 2), -10);
            LeafGraphics.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, (LeafGraphics.transform.localRotation.eulerAngles.z - 6)));
            frames--;
            yield return new WaitForEndOfFrame();
        } while (frames > 15);

        do {
            LeafGraphics.transform.localPosition = new Vector3((LeafGraphics.transform.localPosition.x - 2), (LeafGraphics.transform.localPosition.y - 2), -2);
            LeafGraphics.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, (LeafGraphics.transform.localRotation.eulerAngles.z + 6)));
            frames--;
            yield return new WaitForEndOfFrame();
        } while (frames >= 1);
        yield return null;
    }


}
