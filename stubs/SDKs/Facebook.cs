// Stand-in for the Facebook SDK for Unity's platform loading (namespace Facebook): FB with its
// CompiledFacebookLoader, IFacebook, FBComponentFactory and the iOS implementation IOSFacebook,
// as src/Facebook/IOSFacebookLoader.cs uses them. There is no Facebook here: a loader, when it
// starts, takes its platform's IFacebook, logs it as loaded and removes itself, as the SDK's
// loaders do; the platform object does nothing.
using UnityEngine;

namespace Facebook
{
	public interface IFacebook
	{
	}

	public class IOSFacebook : MonoBehaviour, IFacebook
	{
	}

	public static class FBComponentFactory
	{
		private const string GAME_OBJECT_NAME = "UnityFacebookSDKPlugin";

		/// <summary>The component on the SDK's own object (made once, kept across scenes).</summary>
		public static T GetComponent<T>() where T : MonoBehaviour
		{
			GameObject facebookGameObject = GameObject.Find(GAME_OBJECT_NAME);
			if (facebookGameObject == null)
			{
				facebookGameObject = new GameObject(GAME_OBJECT_NAME);
				Object.DontDestroyOnLoad(facebookGameObject);
			}
			T component = facebookGameObject.GetComponent<T>();
			if (component == null)
				component = facebookGameObject.AddComponent<T>();
			return component;
		}
	}

	public static class FB
	{
		/// <summary>The platform implementation that a loader handed over.</summary>
		public static IFacebook FacebookImpl { get; private set; }

		public abstract class CompiledFacebookLoader : MonoBehaviour
		{
			protected abstract IFacebook fb { get; }

			private void Start()
			{
				FacebookImpl = fb;
				Debug.Log("[Facebook] loaded " + FacebookImpl.GetType().Name);
				Destroy(this);
			}
		}
	}
}
