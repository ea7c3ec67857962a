/*
 * Shows the flower sprite for a stage number, either swapped at once or cross-faded from the
 * previous stage's sprite over one second, then runs the optional callback.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace FlowerEvent
{
	public class FlowerView : MonoBehaviour
	{
		[SerializeField] private tk2dSprite _flowerSprite;
		[SerializeField] private tk2dSprite _fadedSprite;
		private const string SPRITE_NAME_PREFIX = "flower_";

		public void SetValue(int newValue, bool animated = false, Action callback = null)
		{
			if (!animated)
			{
				_fadedSprite.color = new Color(1,1,1,0);
				_flowerSprite.color = new Color(1,1,1,1);
				_flowerSprite.SetSprite(string.Format("{0}{1}", SPRITE_NAME_PREFIX, newValue));
				if (callback != null)
				{
					callback();
				}
			}
			else
			{
				StartAnimation(newValue, callback);
			}
		}

		/// <summary>
		/// Fades flower_{n-1} out while flower_n fades in, driven by one tween of a local value
		/// from 0 to 1. A whole-number float formats without decimals, so the sprite names match
		/// the instant path.
		/// </summary>
		private void StartAnimation(float newValue, Action callback)
		{
			_fadedSprite.SetSprite(string.Format("{0}{1}", SPRITE_NAME_PREFIX, newValue - 1));
			_fadedSprite.color = new Color(1,1,1,1);
			_flowerSprite.SetSprite(string.Format("{0}{1}", SPRITE_NAME_PREFIX, newValue));
			_flowerSprite.color = new Color(1,1,1,0);
			float currentValue = 0;
			DOTween.To(() => currentValue, x => currentValue = x, 1, 1).OnComplete(() =>
			{
				if (callback != null)
				{
					callback();
				}
			}).OnUpdate(() =>
			{
				_flowerSprite.color = new Color(1,1,1,currentValue);
				_fadedSprite.color = new Color(1,1,1,1-currentValue);
			});
		}
	}
}
