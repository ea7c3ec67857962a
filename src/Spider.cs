/*
 * Plays the spider's weave clip on demand through its animator.
 */
using UnityEngine;

public class Spider : BaseItem {

    public tk2dSpriteAnimator anim;

    public void PlayWeaverAnim() {
        anim.Play("Spider_weave");
    }
}
