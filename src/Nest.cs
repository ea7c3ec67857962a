/*
 * Counts the nest's turns through states 0, 1 and 2 and redraws its sprite on each counted turn.
 * Stepping past 2 wraps to 0 and adds one locust at the nest's coordinates. A call to SkipNextTurn
 * makes the next NestStep do nothing.
 */
using UnityEngine;

public class Nest : BaseItem {
    private int _curStep;
    private bool _isSkipNextTurn = false;
    public tk2dSpriteAnimator nest_eyes_anim;

    public void NestStep() {
        if (!_isSkipNextTurn) {
            _curStep++;
            if (_curStep > 2) {
                _curStep = 0;
                MyFieldController.AddLocust(Coords, 1);
            }
            RefreshNestGraphics();
        } else {
            _isSkipNextTurn = false;
        }
    }

    private void RefreshNestGraphics() {
        var spriteName = string.Format("locust_nest_{0}", _curStep);
        MainSprite.SetSprite(spriteName);
        // The eye animation runs only in the state just after a locust was added.
        if (_curStep == 0) {
            nest_eyes_anim.enabled = true;
        } else {
            nest_eyes_anim.enabled = false;
        }
    }

    public void SkipNextTurn() {
        _isSkipNextTurn = true;
    }


}
