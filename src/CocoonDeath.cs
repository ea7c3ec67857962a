/*
 * Removes its object when the child sprite animator completes any clip; the handler subscribed in
 * Awake is detached in OnDestroy.
 */
using UnityEngine;

public class CocoonDeath : MonoBehaviour
{
	private tk2dSpriteAnimator _animator;

	private void Awake()
	{
		_animator = gameObject.GetComponentInChildren<tk2dSpriteAnimator>();
		_animator.AnimationCompleted += SelfDestroy;
	}

	private void OnDestroy()
	{
		_animator.AnimationCompleted -= SelfDestroy;
	}

	private void SelfDestroy(tk2dSpriteAnimator myAnimator, tk2dSpriteAnimationClip myAC)
	{
		Destroy(gameObject);
	}
}
