/*
 * Destroys its object once the child sprite animator finishes a clip, first raising OnAnimationEnd
 * so listeners can react before the object is removed.
 */
using System;
using UnityEngine;

public class CabbageButterflyBoom : MonoBehaviour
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
		if (OnAnimationEnd != null)
		{
			OnAnimationEnd();
		}

		// Runs after the event, so subscribers still see a live object.
		Destroy(gameObject);
	}

	public event Action OnAnimationEnd;
}
