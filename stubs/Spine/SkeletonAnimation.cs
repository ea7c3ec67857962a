// Stand-in for the Spine runtime for Unity (Spine.Unity.SkeletonAnimation): the skeleton art is
// missing, so this is a blank placeholder that keeps the skin, animation name, loop flag and time
// scale that are set.
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonAnimation : MonoBehaviour
	{
		public string initialSkinName;
		public bool loop;
		public float timeScale = 1f;

		/// <summary>The animation being played, as set.</summary>
		public string AnimationName { get; set; }

		/// <summary>Rebuilds the skeleton with initialSkinName; there is nothing to build here.</summary>
		public void Initialize(bool overwrite)
		{
		}
	}
}
