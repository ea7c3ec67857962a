/*
 * Plays a coin's sprite animation only while some camera sees it.
 */
using UnityEngine;

public class tk2dTileMapDemoCoin : MonoBehaviour
{
	public tk2dSpriteAnimator animator;

	/// <summary>
	/// Without an animator the script disables itself. Otherwise the animation stays off until the
	/// coin is visible.
	/// </summary>
	void Awake()
	{
		if (animator == null)
		{
			Debug.LogError("Coin - Assign animator in the inspector before proceeding.");
			this.enabled = false;
		}
		else
		{
			animator.enabled = false;
		}
	}

	void OnBecameInvisible()
	{
		if (animator.enabled)
			animator.enabled = false;
	}

	void OnBecameVisible()
	{
		if (!animator.enabled)
			animator.enabled = true;
	}
}
