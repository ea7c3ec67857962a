/*
 * Shows progress by clipping a sprite to value/_max, either instantly or by tweening over 2.5
 * seconds from one unit below the target, then raising OnAnimationComplete and the caller's
 * callback.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace FlowerEvent {
    public class ProgressBarView : MonoBehaviour {
        public event Action OnAnimationComplete;

        [SerializeField] private tk2dClippedSprite _progressSprite;

        [SerializeField] private float _max;

        public void SetValue(float value, bool animated = false, Action callback = null) {
            if (!animated) {
                // With _max 10 and value 4, the sprite shows its left 40%.
                _progressSprite.clipTopRight = new Vector2(value / _max, 1);
            } else {
                // Animation always covers one unit: value 3 runs from 2 to 3.
                StartAnimation(value - 1f, value, callback);
            }
        }

        private void StartAnimation(float oldValue, float newValue, Action callback) {
            float currentValue = oldValue;

            SetValue(currentValue);
            
            DG.Tweening.DOTween
                .To(() => currentValue, x => { currentValue = x; }, newValue, 2.5f)
                .OnComplete(() => {
                    OnAnimationComplete?.Invoke();
                    callback?.Invoke();
                })
                .OnUpdate(() => SetValue(currentValue));
        }
    }
}
